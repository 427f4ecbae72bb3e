namespace Plugin.App.Handlers {
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using Plugin.App.Interfaces;
    using Plugin.Sdk.Interfaces;
    using JetBrains.Annotations;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// Hands every order the front changes to the testing scripts, one at a time and off the front's
    /// notification thread: a scenario blocks for 80 s, and the changes it makes queue behind it.
    /// </summary>
    [UsedImplicitly]
    public sealed class OrderChangedHandler : IHandler {
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly IOrderTestingScriptService _orderTestingScriptService;

        //---------------------------------------------------------------------------

        public OrderChangedHandler(ILogger logger, INotificationService notificationService, IOrderTestingScriptService orderTestingScriptService) {
            _logger = logger;
            _notificationService = notificationService;
            _orderTestingScriptService = orderTestingScriptService;
        }

        //---------------------------------------------------------------------------

        public IDisposable Subscribe() => _notificationService.OrderChanged.ObserveOn(TaskPoolScheduler.Default).Subscribe(OnOrderChanged);

        //---------------------------------------------------------------------------

        private void OnOrderChanged(IOrder order) {
            try {
                _orderTestingScriptService.StartTestingScript(order);
            }
            catch (Exception e) {
                // An error for one order must not end the subscription for the next ones.
                _logger.Error(e, "Заказ {Number}:{Id}. Не удалось обработать изменение заказа: {Error}", order.Number, order.Id, e.Message);
            }
        }
    }
}
