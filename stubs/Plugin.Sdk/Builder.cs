// Stand-in for the plug-in SDK's ContainerBuilder extensions that this plug-in needs.
namespace Plugin.Sdk.Extensions.Builder {
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using System.Reflection;
    using Autofac;
    using Plugin.Sdk.Interfaces;
    using Plugin.Sdk.Services;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Security;
    using Serilog;
    using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

    public static partial class BuilderExtensions {
        /// <summary>
        /// The front's services, and the credentials signed in with the plug-in's PIN.
        /// </summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder) {
            builder.RegisterInstance(PluginContext.Operations).As<IOperationService>();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>();
            builder.RegisterInstance(PluginContext.Integration).As<IPluginIntegrationService>();
            builder.Register(context => context.Resolve<IOperationService>().AuthenticateByPin(context.Resolve<IGeneralConstantsService>().IikoUserPin))
                .As<ICredentials>().SingleInstance();
            return builder;
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// One console logger with the plug-in's tags and release; it also becomes Serilog's Log.Logger.
        /// </summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder, Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> getTags) {
            builder.Register(context => {
                var constants = context.Resolve<IGeneralConstantsService>();
                var loggerConfiguration = configuration()
                    .Enrich.WithProperty("ProjectName", constants.ProjectName)
                    .Enrich.WithProperty("ReleaseVersion", constants.ReleaseVersion)
                    .Enrich.WithProperty("ReleaseType", constants.ReleaseType)
                    .WriteTo.Console();
                foreach (var tag in getTags(context))
                    loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);
                return Log.Logger = loggerConfiguration.CreateLogger();
            }).As<ILogger>().SingleInstance();
            return builder;
        }

        //---------------------------------------------------------------------------

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) {
            builder.RegisterAssemblyTypes(assembly).AssignableTo<IHandler>().As<IHandler>().SingleInstance();
            builder.RegisterBuildCallback(scope => {
                foreach (var handler in scope.Resolve<IEnumerable<IHandler>>())
                    subscription.Add(handler.Subscribe());
            });
            return builder;
        }

        //---------------------------------------------------------------------------

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder) where T : IGeneralConstantsService {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        //---------------------------------------------------------------------------

        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly) {
            builder.RegisterAssemblyTypes(assembly).Where(type => type.Name.EndsWith("Service")).AsImplementedInterfaces().SingleInstance();
            return builder;
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// The plug-in's own registrations, then each configuration service of its assembly as itself.
        /// </summary>
        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin frontPlugin) {
            frontPlugin.Configuration(builder);
            builder.RegisterAssemblyTypes(frontPlugin.GetType().Assembly).Where(IsConfigurationService).AsSelf().SingleInstance();
            return builder;
        }

        //---------------------------------------------------------------------------

        private static bool IsConfigurationService(Type type) {
            for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(BaseConfigurationService<>))
                    return true;
            return false;
        }
    }
}
