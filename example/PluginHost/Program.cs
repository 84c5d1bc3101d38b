// The example host: constructs a plug-in's [Plugin] class with the host stand-in, then uses what it registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Finkit.ManicTime.Common.Servers.Repositories;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace PluginHost
{
    public static class Program
    {
        private const string Usage = "usage: PluginHost socket [process name]\n"
            + "       PluginHost customtitle <data folder> [--old-file <path>] [--jumplist] <process>=<window title>...\n"
            + "       PluginHost exchange (<user> <password> | --email <address>) <from yyyy-MM-dd> <to yyyy-MM-dd>\n"
            + "       PluginHost google <user id> <from yyyy-MM-dd> <to yyyy-MM-dd> [<calendar id>,...]\n"
            + "       PluginHost outlook <from yyyy-MM-dd> <to yyyy-MM-dd>";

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
                    case "customtitle" when args.Length > 1:
                        return CustomTitle(args.Skip(1).ToList(), output);
                    case "exchange" when args.Length == 5:
                        return Exchange(args, output);
                    case "google" when args.Length == 4 || args.Length == 5:
                        return Google(args, output);
                    case "outlook" when args.Length == 3:
                        return Outlook(args, output);
                    default:
                        output.WriteLine(Usage);
                        return 2;
                }
            }
            catch (Exception thrown)
            {
                var exception = Unwrap(thrown);
                output.WriteLine("stopped: " + exception.GetType().FullName + ": " + exception.Message);
                output.WriteLine(thrown);
                return 1;
            }
        }

        private static int Socket(string processName, TextWriter output)
        {
            var registry = new ServiceRegistry();
            var assembly = ConstructPlugin("Plugins.Socket", registry).GetType().Assembly;
            foreach (var retriever in registry.GetInstances<IDocumentRetreiver>())
                PrintDocument(output, retriever.GetDocument(new ApplicationInfo { ProcessName = processName }));
            foreach (var provider in Implementations<IApplicationStatusProvider>(assembly))
                output.WriteLine("status: " + provider.GetApplicationStatus(new ActiveProcess { ProcessName = processName }, IntPtr.Zero));
            return 0;
        }

        private static int CustomTitle(List<string> args, TextWriter output)
        {
            var settings = new Dictionary<string, object>();
            var context = new PluginContext { Name = "CustomTitle", DataDirectory = Path.GetFullPath(args[0]) };
            args.RemoveAt(0);
            var oldFile = args.IndexOf("--old-file");
            if (oldFile >= 0)
            {
                settings[AppSettingsKeyMap.Global.CustomTitleFile] = args[oldFile + 1];
                args.RemoveRange(oldFile, 2);
            }
            if (args.Remove("--jumplist"))
                settings[AppSettingsKeyMap.Global.UseJumpListRecentFile] = true;

            var registry = new ServiceRegistry();
            using (ConstructPlugin("Plugins.CustomTitle", new GlobalAppSettings(settings), registry, context) as IDisposable)
            {
                var retriever = registry.GetInstances<IDocumentRetreiver>().Single();
                foreach (var application in args.Select(a => a.Split(new[] { '=' }, 2)))
                {
                    output.Write(application[0] + " \"" + application[1] + "\" -> ");
                    PrintDocument(output, retriever.GetDocument(new ApplicationInfo { ProcessName = application[0], Name = application[0], WindowTitle = application[1] }));
                }
            }
            return 0;
        }

        private static int Exchange(string[] args, TextWriter output)
        {
            TrustCertificate(Environment.GetEnvironmentVariable("TRUSTED_CERTIFICATE"));
            var from = DateTime.Parse(args[3], CultureInfo.InvariantCulture);
            var to = DateTime.Parse(args[4], CultureInfo.InvariantCulture);
            var host = new CalendarHost();
            host.Start("ClientPlugins.Timelines.ExchangeCalendar");
            var timeline = host.Timelines.Create("ManicTime/ExchangeCalendar", null);
            if (args[1] == "--email")
                timeline.Properties["Email"] = args[2];
            else
            {
                timeline.Properties["UserName"] = args[1];
                timeline.Properties["EncryptedPassword"] = new PasswordEncryptor().EncryptPassword(args[2]);
            }
            return host.Load("ManicTime/ExchangeCalendar", timeline, from, to, output);
        }

        private static int Google(string[] args, TextWriter output)
        {
            var host = new CalendarHost();
            var accessToken = Environment.GetEnvironmentVariable("GOOGLE_ACCESS_TOKEN");
            if (accessToken != null)
                SignIn(host.Context.DataDirectory, args[1], accessToken);
            host.Start("ClientPlugins.Timelines.GoogleCalendar");
            var timeline = host.Timelines.Create("ManicTime/GoogleCalendar", null);
            timeline.Properties["UserId"] = args[1];
            timeline.Properties["CalendarsToShow"] = args.Length == 5 ? args[4].Split(',') : null;
            return host.Load("ManicTime/GoogleCalendar", timeline,
                DateTime.Parse(args[2], CultureInfo.InvariantCulture), DateTime.Parse(args[3], CultureInfo.InvariantCulture), output);
        }

        private static int Outlook(string[] args, TextWriter output)
        {
            var host = new CalendarHost();
            host.Start("ClientPlugins.Timelines.OutlookCalendar");
            return host.Load("ManicTime/OutlookCalendar", host.Timelines.Create("ManicTime/OutlookCalendar", null),
                DateTime.Parse(args[1], CultureInfo.InvariantCulture), DateTime.Parse(args[2], CultureInfo.InvariantCulture), output);
        }

        /// <summary>Keeps an access token for the user where the plug-in's authorization looks first, as an earlier sign-in would.</summary>
        public static void SignIn(string dataDirectory, string userId, string accessToken)
        {
            new FileDataStore(dataDirectory, true).StoreAsync(userId, new TokenResponse
            {
                AccessToken = accessToken,
                TokenType = "Bearer",
                ExpiresInSeconds = 3600,
                IssuedUtc = DateTime.UtcNow
            }).Wait();
        }

        /// <summary>The exception that a reflection call, a type initializer or a task wraps.</summary>
        public static Exception Unwrap(Exception exception)
        {
            while ((exception is TargetInvocationException || exception is TypeInitializationException || exception is AggregateException)
                   && exception.InnerException != null)
                exception = exception.InnerException;
            return exception;
        }

        /// <summary>Trusts the certificate of a stand-in server, given as a PEM file, besides the machine's own.</summary>
        public static void TrustCertificate(string path)
        {
            if (path == null)
                return;
            var trusted = new X509Certificate2(File.ReadAllBytes(path));
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate?.GetCertHashString() == trusted.GetCertHashString();
        }

        private static void PrintDocument(TextWriter output, DocumentInfo document)
        {
            output.WriteLine(document == null
                ? "document: none"
                : "document: " + document.DocumentType + " | " + document.DocumentName + " | " + (document.ExecutablePath ?? document.DocumentGroupName) + " | " + document.Title);
        }

        /// <summary>Loads the plug-in assembly and constructs its [Plugin] class from the host services that its constructor asks for.</summary>
        internal static object ConstructPlugin(string assemblyName, params object[] hostServices)
        {
            var assembly = Assembly.Load(assemblyName);
            var type = LoadableTypes(assembly).Single(t => t.GetCustomAttributes(typeof(PluginAttribute), false).Any());
            var constructor = type.GetConstructors().Single();
            var arguments = constructor.GetParameters()
                .Select(p => hostServices.First(s => p.ParameterType.IsInstanceOfType(s)))
                .ToArray();
            return constructor.Invoke(arguments);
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
