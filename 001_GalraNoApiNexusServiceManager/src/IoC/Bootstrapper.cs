/*
 * Builds the StructureMap container for the service manager. It scans the application's own
 * assemblies for convention-based, page and service registrations, then sets explicit lifetimes
 * for windows, view models, environments and helpers. Once the container exists, it generates
 * setting types, subscribes the status view model to the shared progress reporter, and registers a
 * SQL client provider factory if none is registered yet.
 */
using System;
using Microsoft.Data.SqlClient;
using GalraNo.Api.Common.DateTimes;
using GalraNo.Api.Common.Encryption;
using GalraNo.Api.Nexus.Common.Cryptography;
using GalraNo.Api.Nexus.Common.Environments;
using GalraNo.Api.Nexus.Common.Installation.Services;
using GalraNo.Api.Nexus.Common.Models;
using GalraNo.Api.Nexus.Common.ServiceChecks.Infrastructure;
using GalraNo.Api.Nexus.ServiceManager.Common;
using GalraNo.Api.Nexus.ServiceManager.Common.Providers;
using GalraNo.Api.Nexus.ServiceManager.Model;
using GalraNo.Api.Nexus.ServiceManager.Views;
using GalraNo.Api.Nexus.ServiceManager.Views.Model;
using StructureMap;
using StructureMap.Graph;
using System.Data.Common;

namespace GalraNo.Api.Nexus.ServiceManager.IoC
{
    public static class Bootstrapper
    {
        const string SQL_PROVIDER_NAME = "System.Data.SqlClient";

        public static IContainer Init()
        {
            var container = new Container(compositionRoot =>
            {
                compositionRoot.Scan(assemblyScanner =>
                {
                    // Only assemblies in the application folder whose full name starts with
                    // "GalraNo.Api." are scanned, so the default IFoo-to-Foo convention applies
                    // only within them.
                    assemblyScanner.AssembliesFromPath(AppDomain.CurrentDomain.BaseDirectory,
                                                       assembly => assembly.FullName.StartsWith("GalraNo.Api."));
                    // Also adds the assembly that contains this bootstrapper, whatever its name.
                    assemblyScanner.TheCallingAssembly();
                    // Every IPage implementation becomes a named instance keyed by its type name,
                    // so a page class named HomePage would be fetched with the name "HomePage".
                    assemblyScanner.AddAllTypesOf<IPage>().NameBy(t => t.Name);
                    // All IGalraNoService implementations are registered, so the manageable
                    // services can be resolved as one collection without being listed here.
                    assemblyScanner.AddAllTypesOf<IGalraNoService>();
                    assemblyScanner.WithDefaultConventions();
                });

                // No lifecycle is set here, nor for the API database view model and the logger
                // below, so StructureMap builds a new one per request; the entries marked
                // Singleton share one instance for the container's life.
                compositionRoot.For<IMainWindow>().Use<MainWindow>();
                compositionRoot.For<IMainWindowViewModel>().Singleton().Use<MainWindowViewModel>();
                compositionRoot.For<INewEnvironment>().Singleton().Use<NewEnvironment>();
                compositionRoot.For<INavigationProvider>().Singleton().Use<NavigationProvider>();
                compositionRoot.For<IApiDatabaseViewModel>().Use<ApiDatabaseViewModel>();
                compositionRoot.For<ISettingsFactory>().Singleton().Use<SettingsFactory>();
                // Each environment is a singleton named instance, so a caller picks one by its
                // lowercase key, such as "staging2".
                compositionRoot.For<IEnvironment>().Use<Development>().Singleton().Named("development");
                compositionRoot.For<IEnvironment>().Use<Production>().Singleton().Named("production");
                compositionRoot.For<IEnvironment>().Use<Staging>().Singleton().Named("staging");
                compositionRoot.For<IEnvironment>().Use<Staging2>().Singleton().Named("staging2");
                compositionRoot.For<IEnvironment>().Use<LocalEnvironment>().Singleton().Named("localenvironment");
                compositionRoot.For<ICurrentEnvironment>().Use<CurrentEnvironment>().Singleton();
                compositionRoot.For<IHashProvider>().Singleton().Use<GalraNo.Api.Common.Encryption.DefaultHashProvider>();
                compositionRoot.For<IKeyGenerator>().Singleton().Use<DefaultKeyGenerator>();
                // Forcing the parameterless constructor makes Progress capture the
                // SynchronizationContext that is current when it is first built, which happens at
                // the resolve in Init; ProgressChanged handlers are posted to that context.
                compositionRoot.For<IProgress<ProgressReporting>>().Use<Progress<ProgressReporting>>()
                    .SelectConstructor(() => new Progress<ProgressReporting>()).Singleton();
                compositionRoot.For<IApiParentNodeStatusViewModel>().Singleton().Use<ApiParentNodeStatusViewModel>();
                compositionRoot.For<IYamlProvider>().Singleton().Use<YamlProvider>();
                compositionRoot.For<IFileSystemProvider>().Singleton().Use<FileSystemProvider>();
                compositionRoot.For<GalraNo.Api.Common.Logger.ILogger>().Use<Common.Logger>();
                compositionRoot.For<IDateTimeSource>().Singleton().Use<GalraNo.Api.Common.DateTimes.ManagementApiCalibratedDateTimeSource>();
                compositionRoot.For<IServiceCheckManager>().Singleton().Use<StubServiceCheckManager>();
                compositionRoot.For<IProgress<ProgressReporting>>().Use<Progress<ProgressReporting>>()
                    .SelectConstructor(() => new Progress<ProgressReporting>()).Singleton();
                compositionRoot.For<IEncryptionProvider>().Singleton().Use<EncryptionProvider>();
            });

            SettingsTypeGenerator.GenerateSettingTypes();

            var statusViewModel = container.GetInstance<IApiParentNodeStatusViewModel>();
            // Both calls return the same singleton, so the handler is attached to it once. The
            // casts below fail if IProgress is ever registered to another type.
            var logStatus = container.GetInstance<IProgress<ProgressReporting>>();
            var errorStatus = container.GetInstance<IProgress<ProgressReporting>>();

            ((Progress<ProgressReporting>)logStatus).ProgressChanged += statusViewModel.OnProgressChanged;
            // Prevents a second subscription, which would deliver each report to the view model
            // twice.
            if (!ReferenceEquals(errorStatus, logStatus))
                ((Progress<ProgressReporting>)errorStatus).ProgressChanged += statusViewModel.OnProgressChanged;

            // Registers only when the name is unknown, so a factory registered earlier under this
            // name is kept.
            if (!DbProviderFactories.TryGetFactory(SQL_PROVIDER_NAME, out var _))
                DbProviderFactories.RegisterFactory(SQL_PROVIDER_NAME, SqlClientFactory.Instance);

            return container;
        }
    }
}
