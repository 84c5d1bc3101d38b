// Stand-in for the host's wizard framework that add-timeline wizards derive from, and the view base class.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    /// <summary>What a wizard page is editing: an existing timeline, or the new and changed ones it makes.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }

        public List<Timeline> NewTimelines { get; } = new List<Timeline>();

        public List<Timeline> ChangedTimelines { get; } = new List<Timeline>();
    }

    public interface IWizardHost
    {
        void SetError(Exception error, string message);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged, IWizardHost where TState : new()
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; } = new TState();

        public IWizardHost Host { get; set; }

        public string Header { get; set; }

        public string HelpUri { get; set; }

        public string StatusAndImportInformation { get; set; }

        public string StatusHelpTopic { get; set; }

        public Exception HostError { get; private set; }

        public MessageButtons? Result { get; private set; }

        public bool ControlsEnabled { get; private set; } = true;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        protected WizardModel()
        {
            Host = this;
        }

        public abstract bool IsLastPage { get; }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        protected virtual void OnCancel()
        {
        }

        public void Cancel() => OnCancel();

        public void SetError(Exception error, string message) => HostError = error;

        protected void CloseWithResult(MessageButtons result) => Result = result;

        protected void EnableControls(bool enabled) => ControlsEnabled = enabled;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyOfPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _isEnabled = true;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter) => _execute();
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base class of the host's views.</summary>
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}
