// Stand-in for the host's plug-in API: the attribute it looks for, the service registry and the plug-in context it hands in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    /// <summary>Keeps what is registered so that the host can use it.</summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<KeyValuePair<Type, object>> _instances = new List<KeyValuePair<Type, object>>();

        public void RegisterInstance<T>(T instance)
        {
            _instances.Add(new KeyValuePair<Type, object>(typeof(T), instance));
        }

        public IEnumerable<T> GetInstances<T>()
        {
            return _instances.Where(i => i.Key == typeof(T)).Select(i => (T)i.Value);
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host tells a plug-in about itself.</summary>
    public class PluginContext
    {
        public string Name { get; set; }

        public string DataDirectory { get; set; }
    }
}
