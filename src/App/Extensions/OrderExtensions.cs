namespace Plugin.App.Extensions {
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Extensions;
    using Serilog;

    public static class OrderExtensions {
        /// <summary>
        /// Sends the order as the front holds it now to the kitchen.
        /// </summary>
        public static void DoCooking(this IOrder order, ILogger logger, IOperationService operationService, ICredentials credentials) {
            order = order.GetCurrentVersion(operationService);
            logger.Information("Заказ {Number}:{Id}. Отправляем заказ на кухню.", order.Number, order.Id);
            operationService.SendOrderToKitchen(credentials, order);
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// Marks the order as the front holds it now as served.
        /// </summary>
        public static void DoServed(this IOrder order, ILogger logger, IOperationService operationService, ICredentials credentials) {
            order = order.GetCurrentVersion(operationService);
            logger.Information("Заказ {Number}:{Id}. Помечаем заказ как приготовлен.", order.Number, order.Id);
            operationService.ServeOrder(credentials, order);
        }
    }
}
