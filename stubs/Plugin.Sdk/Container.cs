// Stand-in for the plug-in SDK's IContainer extensions and its service locator.
namespace Plugin.Sdk.Extensions.Container {
    using System;
    using System.Reactive.Disposables;
    using Autofac;
    using Plugin.Sdk.Interfaces;

    public static partial class ContainerExtensions {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer) {
            setContainer(container);
            return container;
        }

        //---------------------------------------------------------------------------

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription) {
            frontPlugin.Run(container, subscription);
            return container;
        }
    }
}

namespace Plugin.Sdk.Wpf {
    using Autofac;

    /// <summary>
    /// The locator: the plug-in's container, for code that the container does not create.
    /// </summary>
    public static class PluginContext {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container) { Container = container; }
    }
}
