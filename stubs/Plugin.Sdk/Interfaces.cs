// Stand-in for the plug-in SDK (Plugin.Sdk), which NuGet does not serve: the interfaces that the
// plug-in implements or calls, with only the members that it and this stand-in use.
namespace Plugin.Sdk.Interfaces {
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using Autofac;

    /// <summary>
    /// The plug-in's hooks: log tags, container setup, start and stop.
    /// </summary>
    public interface IFrontPlugin {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    //---------------------------------------------------------------------------

    public interface IGeneralConstantsService {
        string IikoUserPin { get; }
        string ProjectName { get; }
        string ReleaseVersion { get; }
        string ReleaseType { get; }
    }

    //---------------------------------------------------------------------------

    /// <summary>
    /// Registered and subscribed by AddAndRegisterHandlers once the container is built.
    /// </summary>
    public interface IHandler {
        IDisposable Subscribe();
    }
}
