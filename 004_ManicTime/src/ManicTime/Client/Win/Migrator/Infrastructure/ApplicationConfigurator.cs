/*
 * Builds an Autofac container and returns the IServiceLocator resolved from it. The container
 * holds modules from a list of assemblies (three by default, plus any added), caller-supplied
 * instances with their service types, SqliteDatabaseProvider and the container itself. The fluent
 * With* calls collect state that Configure reads, so they must come before Configure, which can
 * succeed only once per configurator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Ioc;
using Shared.Storage;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public partial class ApplicationConfigurator
    {
        /// <summary>
        /// Each assembly here is scanned for Autofac modules in list order by RegisterAssemblies.
        /// </summary>
        private readonly List<Assembly> assemblies = new Assembly[]
            {
                typeof(IServiceLocator).Assembly, // Finkit.ManicTime.Shared
                typeof(IPasswordStorage).Assembly, // Shared.Storage
                typeof(SqliteDatabaseProvider).Assembly, // Shared.Storage.Sqlite
            }
            .ToList();

        /// <summary>
        /// Keyed by the instance object itself, so repeated WithInstance calls with an equal
        /// instance merge their service types into one list.
        /// </summary>
        private readonly Dictionary<object, List<Type>> instances = new Dictionary<object, List<Type>>();
        private bool registerAll;

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            // Adding an assembly already in the list throws, so each assembly is scanned once.
            if (assemblies.Contains(assembly))
                throw new InvalidOperationException($"Given assembly is not on the list: {assembly}");

            assemblies.Add(assembly);
            return this;
        }

        public ApplicationConfigurator WithInstance(object instance)
        {
            // Exposes the instance only as its runtime type. A null argument fails at GetType
            // before reaching the null check below.
            return WithInstance(instance, instance.GetType());
        }

        public ApplicationConfigurator WithInstance<TService>(object instance)
        {
            return WithInstance(instance, typeof(TService));
        }

        /// <summary>
        /// Example: WithInstance(x, typeof(A)) followed by WithInstance&lt;B&gt;(x) leaves x mapped
        /// to [A, B], so one registration serves both.
        /// </summary>
        public ApplicationConfigurator WithInstance(object instance, params Type[] serviceTypes)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            if (instances.TryGetValue(instance, out List<Type> types))
            {
                types.AddRange(serviceTypes);
            }
            else
            {
                instances.Add(instance, serviceTypes.ToList());
            }

            return this;
        }

        public IServiceLocator Configure()
        {
            if (registerAll)
                throw new InvalidOperationException("Already configured");

            var containerBuilder = new ContainerBuilder();
            RegisterAssemblies(containerBuilder);
            IContainer container = null;

            instances.Each(kvp => containerBuilder.RegisterInstance(kvp.Key).As(kvp.Value.ToArray()));
            containerBuilder.RegisterType<SqliteDatabaseProvider>().AsSelf().As<ISqliteDatabaseProvider>();

            // The lambda captures the local variable, which is still null here. Build assigns it
            // before anything can be resolved, so resolving IContainer yields the built container.
            containerBuilder.Register(c => container).As<IContainer>();

            container = containerBuilder.Build(ContainerBuildOptions.None);

            // Set only after Build returns, so a Configure call that throws during building can be
            // retried.
            registerAll = true;

            // IServiceLocator must be registered by a scanned module or a supplied instance,
            // otherwise Autofac throws here.
            return container.Resolve<IServiceLocator>();
        }

        private void RegisterAssemblies(ContainerBuilder containerBuilder)
        {
            foreach (Assembly assembly in assemblies)
            {
                containerBuilder.RegisterAssemblyModules(assembly);
            }
        }
    }
}
