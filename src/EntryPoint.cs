/*
 * Implements the iiko front plugin interface. The constructor builds the Autofac container through
 * chained SDK extensions and starts the plugin, and Dispose tears everything down. The FrontPlugin
 * instance, the container and a CompositeDisposable are kept in fields because Dispose needs all
 * three. A failure during construction is only logged, so an instance is still created.
 */
namespace Plugin {
    using System;
    using System.Reactive.Disposables;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Autofac;
    using Plugin.Sdk;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Extensions.Container;
    using Plugin.Sdk.Extensions.Builder;
    using Plugin.Sdk.Interfaces;
    using Plugin.Sdk.Wpf;
    using Plugin.Sdk.Wpf.Extensions;
    using Resto.Front.Api;
    using Resto.Front.Api.Attributes;
    using static Resto.Front.Api.PluginContext;

    //---------------------------------------------------------------------------

    [PluginLicenseModuleId(App.Services.GeneralConstantsService.PluginLicense)]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin
    {
        private readonly IContainer _container;
        private readonly Sdk.Interfaces.IFrontPlugin _frontPlugin;
        /// <summary>
        /// Handed to the worker, handler, payment and cheque registration steps and to RunPlugin,
        /// then disposed after the container.
        /// </summary>
        private readonly CompositeDisposable _subscription;

        //---------------------------------------------------------------------------

        public EntryPoint()
        {
            try
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                _subscription = new CompositeDisposable();
                // Created before the builder because the logger tags and the configuration
                // registration both read from it.
                _frontPlugin = new FrontPlugin();

                // Calls before Build add registrations to the ContainerBuilder. Calls after Build
                // act on the built container, ending with RunPlugin.
                _container = new ContainerBuilder()
                .AddIiko()
                .AddLogger(() =>
                        new Serilog.LoggerConfiguration(), _frontPlugin.GetTags)
                .AddAndRegisterWorkers(executingAssembly, _subscription)
                .AddAndRegisterHandlers(executingAssembly, _subscription)
                .AddGeneralConstantsService<Plugin.App.Services.GeneralConstantsService>()
                .AddAndRegisterPaymentProcessors(executingAssembly, _subscription)
                .AddAndRegisterChequeTaskProcessor(executingAssembly, _subscription)
                .RegisterScreens(executingAssembly)
                .RegisterServices(executingAssembly)
                .AddPluginConfigurations(_frontPlugin)
                .Build()
                .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
                .SetReactiveLifetimeScope()
                .CreateAllWithPrecreationAttribute()
                .RunPlugin(_frontPlugin, _subscription);
            }
            catch (Exception e)
            {
                // A failure anywhere in the chain leaves _container null; the exception is logged
                // through PluginContext.Log and not rethrown.
                Log.Error(e.Message, e);
            }
        }

        //---------------------------------------------------------------------------

        public void Dispose()
        {
            try
            {
                // Each teardown step has its own try, so a failure in one still lets the later
                // ones run. InvalidComObjectException is logged only as a warning.
                _frontPlugin.Stop(_container);
            }
            catch (InvalidComObjectException ex)
            {
                Log.Warn(ex.Message);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            try
            {
                _container.Dispose();
            }
            catch (InvalidComObjectException ex)
            {
                Log.Warn(ex.Message);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (InvalidComObjectException ex)
            {
                Log.Warn(ex.Message);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            // Serilog is flushed last, and the final message goes through PluginContext.Log, not
            // Serilog.
            Serilog.Log.CloseAndFlush();
            Log.Info("Plugin stopped.");
        }

        //---------------------------------------------------------------------------
    }
}
