// The example host: constructs a plug-in's [Plugin] class with the host stand-in, then uses what it registered.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace PluginHost
{
    public static class Program
    {
        private const string Usage = "usage: PluginHost socket [process name]";

        public static int Main(string[] args)
        {
            return Run(args, Console.Out);
        }

        public static int Run(string[] args, TextWriter output)
        {
            try
            {
                switch (args.FirstOrDefault())
                {
                    case "socket":
                        return Socket(args.Skip(1).FirstOrDefault() ?? "chrome", output);
                    default:
                        output.WriteLine(Usage);
                        return 2;
                }
            }
            catch (Exception thrown)
            {
                var exception = thrown;
                while ((exception is TargetInvocationException || exception is TypeInitializationException) && exception.InnerException != null)
                    exception = exception.InnerException;
                output.WriteLine("stopped: " + exception.GetType().FullName + ": " + exception.Message);
                output.WriteLine(thrown);
                return 1;
            }
        }

        private static int Socket(string processName, TextWriter output)
        {
            var registry = new ServiceRegistry();
            var assembly = ConstructPlugin("Plugins.Socket", registry);
            foreach (var retriever in registry.GetInstances<IDocumentRetreiver>())
                PrintDocument(output, retriever.GetDocument(new ApplicationInfo { ProcessName = processName }));
            foreach (var provider in Implementations<IApplicationStatusProvider>(assembly))
                output.WriteLine("status: " + provider.GetApplicationStatus(new ActiveProcess { ProcessName = processName }, IntPtr.Zero));
            return 0;
        }

        private static void PrintDocument(TextWriter output, DocumentInfo document)
        {
            output.WriteLine(document == null
                ? "document: none"
                : "document: " + document.DocumentType + " | " + document.DocumentName + " | " + document.DocumentGroupName + " | " + document.Title);
        }

        /// <summary>Loads the plug-in assembly and constructs its [Plugin] class from the host services that its constructor asks for.</summary>
        private static Assembly ConstructPlugin(string assemblyName, params object[] hostServices)
        {
            var assembly = Assembly.Load(assemblyName);
            var type = LoadableTypes(assembly).Single(t => t.GetCustomAttributes(typeof(PluginAttribute), false).Any());
            var constructor = type.GetConstructors().Single();
            var arguments = constructor.GetParameters()
                .Select(p => hostServices.First(s => p.ParameterType.IsInstanceOfType(s)))
                .ToArray();
            constructor.Invoke(arguments);
            return assembly;
        }

        private static T[] Implementations<T>(Assembly assembly)
        {
            return LoadableTypes(assembly)
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (T)Activator.CreateInstance(t))
                .ToArray();
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
