// Stand-in for the plug-in SDK's steps that this plug-in has nothing for: it has no workers,
// payment or cheque task processors, screens or classes marked for precreation, so each of these
// hands the builder or the container on unchanged.
namespace Plugin.Sdk.Extensions.Builder {
    using System.Reactive.Disposables;
    using System.Reflection;
    using Autofac;

    public static partial class BuilderExtensions {
        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) => builder;

        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) => builder;

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) => builder;
    }
}

namespace Plugin.Sdk.Extensions.Container {
    using Autofac;

    public static partial class ContainerExtensions {
        public static IContainer SetReactiveLifetimeScope(this IContainer container) => container;

        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container) => container;
    }
}

namespace Plugin.Sdk.Wpf.Extensions {
    using System.Reflection;
    using Autofac;

    public static class ScreenExtensions {
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly) => builder;
    }
}
