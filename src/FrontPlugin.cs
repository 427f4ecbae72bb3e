/*
 * Minimal IFrontPlugin implementation that adds no logger tags and does nothing on run or stop.
 * Its only registration is one shared CachingService for IAppCache.
 */
namespace Plugin {
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using Autofac;
    using Sdk.Interfaces;
    using LazyCache;

    public class FrontPlugin : IFrontPlugin {
        /// <summary>
        /// Returns a new empty dictionary on each call, so log events get no extra tags.
        /// </summary>
        public Dictionary<string, string> GetTags(IComponentContext context) {
            return new Dictionary<string, string>();
        }

        //---------------------------------------------------------------------------

        public void Configuration(ContainerBuilder builder) { builder.Register(context => new CachingService()).As<IAppCache>().SingleInstance(); }

        //---------------------------------------------------------------------------

        public void Run(IContainer container, CompositeDisposable subscription) {
        }

        //---------------------------------------------------------------------------

        public void Stop(IContainer container) {
        }
    }
}
