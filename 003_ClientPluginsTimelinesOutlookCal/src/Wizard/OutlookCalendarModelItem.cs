/*
 * Checkable wrapper around one Outlook calendar folder, used as a row in the wizard's calendar
 * list. Both setters raise PropertyChanged only when the value actually changes, and the caller's
 * member name supplies the property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                OnPropertyChanged();
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return outlookCalendarFolder; }
            set
            {
                if (outlookCalendarFolder == value)
                {
                    return;
                }
                outlookCalendarFolder = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Initialised with an empty handler, so raising it with no subscribers does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #region Fields

        private bool isChecked;
        private OutlookCalendarFolder outlookCalendarFolder;

        #endregion
    }
}
