/*
 * Drives the IOrderStatusService that the plug-in's container gives against the in-memory
 * FrontHost of a LoadedPlugin. Each check reads the order again through Current, because FrontHost
 * stores every change as a new version and leaves the order object that the test holds as it was
 * created.
 */
namespace Plugin.Tests {
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Autofac;
    using Plugin.App.Interfaces;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Xunit;

    /// <summary>
    /// The status steps through the service as the plug-in's container gives it.
    /// </summary>
    public class OrderStatusServiceTests {
        [Fact]
        public void SendingSkipsACourierWithoutAShiftAndSendsWithTheNext() {
            using (var plugin = new LoadedPlugin()) {
                var front = plugin.Front;
                // This courier has no open personal shift, so FrontHost's ChangeDeliveryCourier
                // throws for it, and the test expects the service to pass it over.
                front.AddUser("Курьер без смены", UserType.DeliveryCourier);
                var courier = front.AddUser("Курьер на смене", UserType.DeliveryCourier);
                front.OpenPersonalShift(courier);
                var delivery = front.CreateDeliveryOrder("", OrderServiceTypes.DeliveryByCourier);

                Assert.True(plugin.Container.Resolve<IOrderStatusService>().TrySetSendingStatus(delivery, front));
                // The delivery object held here is still the first version, so the status and
                // courier are read from the version the front holds now.
                var sent = (IDeliveryOrder)plugin.Current(delivery);
                Assert.Equal(OrderStatus.Sent, sent.Status);
                Assert.Same(courier, sent.Courier);
            }
        }

        //---------------------------------------------------------------------------

        [Fact]
        public void AnOrderOpenInAnEditorIsRetriedUntilTheEditorCloses() {
            using (var plugin = new LoadedPlugin()) {
                var front = plugin.Front;
                var order = front.CreateOrder("");
                // While the editor is open, every change FrontHost makes to this order throws
                // EntityAlreadyInUseException.
                front.OpenEditor(order.Id);
                // Run on the task pool because the call is expected to keep trying until the
                // editor closes, which this thread does below.
                var cooking = Task.Run(() => plugin.Container.Resolve<IOrderStatusService>().TrySetCookingStatus(order, front));

                // The cashier's message is the sign that the service hit the editor lock; the wait
                // fails the test after 5 s.
                LoadedPlugin.WaitUntil(() => front.Messages.Count > 0, 5);
                Assert.Contains("выйдете с окна редактора заказа", front.Messages[0]);
                front.CloseEditor(order.Id);
                // Result blocks until the call that was waiting on the lock returns, after
                // CloseEditor has let the change through.
                Assert.True(cooking.Result);
                Assert.Equal(OrderStatus.Cooking, plugin.Current(order).Status);
            }
        }

        //---------------------------------------------------------------------------

        [Fact]
        public void AnErrorThatIsNotALockIsNotRetried() {
            using (var plugin = new LoadedPlugin()) {
                // FrontHost refuses to pay a delivery by courier with InvalidOperationException,
                // an error other than the editor lock.
                var delivery = plugin.Front.CreateDeliveryOrder("", OrderServiceTypes.DeliveryByCourier);
                var watch = Stopwatch.StartNew();

                Assert.False(plugin.Container.Resolve<IOrderStatusService>().TrySetClosedStatus(delivery, plugin.Front));
                // Finishing in under 5 s with no message to the cashier is how the test tells a
                // single attempt from a retry loop.
                Assert.True(watch.ElapsedMilliseconds < 5000);
                Assert.Empty(plugin.Front.Messages);
                // The status is still New because FrontHost's Change discards the copy of the
                // order when the change throws.
                Assert.Equal(OrderStatus.New, plugin.Current(delivery).Status);
            }
        }
    }
}
