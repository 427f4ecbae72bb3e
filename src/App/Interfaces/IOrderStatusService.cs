/*
 * Names the status steps the plug-in can try on an order; each acts through the given operation
 * service and returns whether it succeeded, and sending and closing accept only delivery orders.
 */
namespace Plugin.App.Interfaces {
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    public interface IOrderStatusService {
        bool TrySetCookingStatus(IOrder order, IOperationService operationService);

        bool TrySetServedStatus(IOrder order, IOperationService operationService);

        bool TrySetSendingStatus(IDeliveryOrder order, IOperationService operationService);

        bool TrySetClosedStatus(IDeliveryOrder order, IOperationService operationService);
    }
}
