// Stand-in for the host's plug-in API: the attribute it looks for, the service registry, locator
// and object builder it hands in, and the plug-in context.
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        void RegisterInstance<T>() where T : class;
    }

    /// <summary>
    /// Keeps what is registered so that the host can use it, and builds classes from it: a
    /// constructor's parameters are filled with registered instances, and a type registered without
    /// an instance is built once, when it is first asked for.
    /// </summary>
    public class ServiceRegistry : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly List<KeyValuePair<Type, object>> _instances = new List<KeyValuePair<Type, object>>();
        private readonly HashSet<Type> _singletons = new HashSet<Type>();

        public void RegisterInstance<T>(T instance)
        {
            _instances.Add(new KeyValuePair<Type, object>(typeof(T), instance));
        }

        public void RegisterInstance<T>() where T : class
        {
            _singletons.Add(typeof(T));
        }

        public IEnumerable<T> GetInstances<T>()
        {
            return _instances.Where(i => i.Key == typeof(T)).Select(i => (T)i.Value);
        }

        public T GetInstance<T>() where T : class => (T)Resolve(typeof(T));

        public T Build<T>() where T : class => (T)Build(typeof(T));

        private object Resolve(Type type)
        {
            var registered = _instances.LastOrDefault(i => type.IsAssignableFrom(i.Key) || type.IsInstanceOfType(i.Value));
            if (registered.Value != null)
                return registered.Value;
            var instance = Build(type);
            if (_singletons.Contains(type))
                _instances.Add(new KeyValuePair<Type, object>(type, instance));
            return instance;
        }

        private object Build(Type type)
        {
            if (type.IsInterface || type.IsAbstract)
                throw new InvalidOperationException("Nothing is registered for " + type.FullName);
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .First(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type)
        {
            return _instances.Any(i => type.IsAssignableFrom(i.Key) || type.IsInstanceOfType(i.Value))
                || (type.IsClass && !type.IsAbstract && type != typeof(string));
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host tells a plug-in about itself.</summary>
    public class PluginContext
    {
        public string Name { get; set; }

        public string PluginVersion { get; set; }

        public string DataDirectory { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>() where T : class;
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>() where T : class;
    }
}
