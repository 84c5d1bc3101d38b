// Stand-in for the host's startup services: services registered in order, started one after
// another until one does not succeed, and stopped in reverse order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        Success,
        Failed,
        Cancelled
    }

    public enum StartupServiceStopKind
    {
        UserExit
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        IStartupServiceRegistry Add<T>() where T : IStartupService;

        IReadOnlyList<Type> Services { get; }
    }

    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> _services = new List<Type>();

        public IReadOnlyList<Type> Services => _services;

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            _services.Add(typeof(T));
            return this;
        }
    }

    /// <summary>Starts the registered services in order; the first that does not succeed ends the start.</summary>
    public class StartupServiceController
    {
        private readonly IStartupServiceRegistry _registry;
        private readonly Func<Type, IStartupService> _resolve;
        private readonly List<IStartupService> _started = new List<IStartupService>();

        public StartupServiceController(IStartupServiceRegistry registry, Func<Type, IStartupService> resolve)
        {
            _registry = registry;
            _resolve = resolve;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            foreach (var type in _registry.Services)
            {
                if (cancellationToken.IsCancellationRequested)
                    return StartupServiceStartResult.Cancelled;
                var service = _resolve(type);
                _started.Add(service);
                var result = await service.StartAsync(cancellationToken).ConfigureAwait(false);
                if (result != StartupServiceStartResult.Success)
                    return result;
            }
            return StartupServiceStartResult.Success;
        }

        public async Task StopAsync(StartupServiceStopKind stopKind, CancellationToken cancellationToken)
        {
            foreach (var service in Enumerable.Reverse(_started))
                await service.StopAsync(cancellationToken).ConfigureAwait(false);
            _started.Clear();
        }
    }
}
