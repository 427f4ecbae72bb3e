/*
 * Loads the plug-in into a new FrontHost for each test and checks that its container gives its
 * services and configuration, and that disposing the entry point disposes the container and stops
 * order handling. Tests run one at a time because FrontHost and the plug-in both set static
 * PluginContext properties, which a parallel test would overwrite.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests {
    using System;
    using System.IO;
    using System.Threading;
    using Autofac;
    using Plugin.App.Interfaces;
    using Plugin.App.Models;
    using Plugin.App.Services.Configs;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Xunit;

    /// <summary>
    /// The front with the plug-in loaded, as the front runs it once the licence is granted.
    /// </summary>
    internal sealed class LoadedPlugin : IDisposable {
        /// <summary>
        /// Each front gets a new empty temp directory as its configs directory, so no settings file
        /// from another run is found there.
        /// </summary>
        public readonly FrontHost Front = new FrontHost(Directory.CreateTempSubdirectory().FullName);
        /// <summary>
        /// Declared after Front because field initialisers run in declaration order, so the
        /// FrontHost constructor has already set PluginContext when the entry point is created.
        /// </summary>
        public readonly EntryPoint EntryPoint = new EntryPoint();

        /// <summary>
        /// Read from the SDK locator on every call, so it gives the container of the plug-in loaded
        /// last.
        /// </summary>
        public IContainer Container => Sdk.Wpf.PluginContext.Container;

        public void Dispose() => EntryPoint.Dispose();

        /// <summary>
        /// Looks the order up by Id, which gives the version the front holds now rather than the
        /// object passed in.
        /// </summary>
        public IOrder Current(IOrder order) => Front.GetOrderById(order.Id);

        public static void WaitUntil(Func<bool> condition, int seconds) {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition()) {
                Assert.True(DateTime.UtcNow < deadline, "Не дождались за " + seconds + " с.");
                Thread.Sleep(100);
            }
        }
    }

    //---------------------------------------------------------------------------

    public class PluginTests {
        [Fact]
        public void StartsWithItsServicesAndStopsWithTheContainerAndTheHandler() {
            var plugin = new LoadedPlugin();
            var container = plugin.Container;
            Assert.NotNull(container.Resolve<IOrderStatusService>());
            Assert.NotNull(container.Resolve<IOrderTestingScriptService>());
            Assert.IsType<PluginConfig>(container.Resolve<PluginConfigurationService>().Config);

            plugin.Dispose();
            Assert.Throws<ObjectDisposedException>(() => container.Resolve<IOrderStatusService>());
            var order = plugin.Front.CreateOrder("%_example_script");
            // The pause gives a handler that is still subscribed time to act; the comment staying
            // as created shows that nothing changed the order after disposal.
            Thread.Sleep(2000);
            Assert.Equal("%_example_script", plugin.Current(order).Comment);
        }
    }
}
