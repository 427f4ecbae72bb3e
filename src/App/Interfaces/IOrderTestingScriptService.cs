/*
 * Runs the testing script for an order; OrderChangedHandler calls it for each order change it
 * receives and logs anything it throws.
 */
namespace Plugin.App.Interfaces {
    using Resto.Front.Api.Data.Orders;

    public interface IOrderTestingScriptService {
        void StartTestingScript(IOrder order);
    }
}
