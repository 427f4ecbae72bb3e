/*
 * Each test creates orders with comments in the loaded plug-in's front, waits until the plug-in
 * clears the comment of one chosen order, then checks the comments and statuses every order was
 * left with. The assertions show which comments count as commands and what each command does.
 */
namespace Plugin.Tests {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Resto.Front.Api.Data.Orders;
    using Xunit;

    /// <summary>
    /// Commands written in comments, run through the front's notifications by the loaded plug-in.
    /// </summary>
    public class ScenarioTests {
        [Fact]
        public void CommandsRunTheirScenariosAndLeaveTheComment() {
            using (var plugin = new LoadedPlugin()) {
                var front = plugin.Front;
                // An order with no comment comes first, so the plug-in must pass over a null
                // comment before it reaches the rest.
                front.CreateOrder(null);
                var hall = front.CreateOrder("Позвонить %_Example_Script");
                var delivery = front.CreateDeliveryOrder("%_example_script", OrderServiceTypes.DeliveryByClient);
                var noCommand = front.CreateOrder(" Без Команды ");
                var courier = front.CreateDeliveryOrder("%_status_change_script", OrderServiceTypes.DeliveryByCourier);
                var last = front.CreateOrder("%_example_script");

                // Orders are handled one at a time, so the last one is done after all the others.
                LoadedPlugin.WaitUntil(() => plugin.Current(last).Comment == "", 10);
                // On a courier delivery, the status-change command leaves both the status and the
                // comment untouched.
                Assert.Equal(OrderStatus.New, plugin.Current(courier).Status);
                Assert.Equal("%_status_change_script", plugin.Current(courier).Comment);
                // The command is matched regardless of case and cut out, keeping the text before
                // it.
                Assert.Equal("Позвонить ", plugin.Current(hall).Comment);
                Assert.Equal("", plugin.Current(delivery).Comment);
                Assert.Equal(" Без Команды ", plugin.Current(noCommand).Comment);
            }
        }

        //---------------------------------------------------------------------------

        [Fact]
        public void EvotestCooksServesAndClosesAPickupDelivery() {
            using (var plugin = new LoadedPlugin()) {
                var statuses = new List<OrderStatus>();
                using (plugin.Front.OrderChanged.Subscribe(order => statuses.Add(order.Status))) {
                    var delivery = plugin.Front.CreateDeliveryOrder("evotest", OrderServiceTypes.DeliveryByClient);
                    LoadedPlugin.WaitUntil(() => plugin.Current(delivery).Comment == "", 100);
                }

                // Distinct drops repeated notifications of one status, so this checks the order in
                // which the statuses first appeared.
                Assert.Equal(new[] { OrderStatus.New, OrderStatus.Cooking, OrderStatus.Served, OrderStatus.Closed }, statuses.Distinct());
            }
        }
    }
}
