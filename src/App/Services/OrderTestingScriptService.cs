/*
 * Runs test scenarios on an order when its comment contains a known command word, with separate
 * command tables for hall orders and delivery orders. StartTestingScript reloads the order,
 * extracts the command from the comment and looks up the matching action. Only if that action
 * finishes without throwing does it delete the command text from the comment, so a later call on
 * the same order finds no command. The status-change scenario drives a delivery through cooking,
 * served and closed via IOrderStatusService, pausing 40 seconds between steps.
 */
namespace Plugin.App.Services {
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Plugin.App.Extensions;
    using Plugin.App.Interfaces;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Interfaces;
    using JetBrains.Annotations;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Extensions;
    using Serilog;

    //---------------------------------------------------------------------------

    public class OrderTestingScriptService : IOrderTestingScriptService
    {
      
        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public OrderTestingScriptService(
            ILogger logger,
            IOperationService operationService,
            IOrderStatusService orderStatusService,
            ICredentials credentials) {
            _logger = logger;
            _operationService = operationService;
            _orderStatusService = orderStatusService;
            _credentials = credentials;
            // Keys are lowercase because FindCommandFromComment lowercases the comment before
            // matching, so a key with capitals could never match. Two delivery keys map to the
            // same StatusChangeScript, and the ExampleScript method group binds to the overload
            // that matches each dictionary's action type.
            _orderScriptDict = new Dictionary<string, Action<IOrder>> {
                { "%_example_script", ExampleScript }
            };
            _deliveryOrderScriptDict = new Dictionary<string, Action<IDeliveryOrder>> {
                { "%_example_script", ExampleScript },
                { "%_status_change_script", StatusChangeScript },
                { "evotest", StatusChangeScript }
            };
        }

        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public void StartTestingScript(IOrder order) {
            // Reloads the order by Id so the comment and type checked below are current, not those
            // of the instance that was passed in.
            order = _operationService.GetOrderById(order.Id);
            var command = FindCommandFromComment(order);
            // Delivery orders are tested first because IDeliveryOrder converts to IOrder.
            // Deliveries use only the delivery table; every other order uses only the hall table.
            if (order is IDeliveryOrder deliveryOrder) {
                // When no key was found, command holds the whole normalized comment, which is not
                // a key, so this lookup fails and only a log line is written.
                if (_deliveryOrderScriptDict.TryGetValue(command, out var action)) {
                    _logger.Information("Заказ доставки {Number}:{Id}. Обнаружен тестовый сценарий для команды: {Command}", order.Number, order.Id, command);
                    try {
                        action(deliveryOrder);
                        _logger.Information("Заказ доставки {Number}:{Id}. Удяляем команду из комментария заказа.", order.Number, order.Id);
                        // Runs only after the action returns; if the action throws, the catch logs
                        // the error and the command stays in the comment.
                        ClearCommand(order, command);
                    }
                    catch (Exception ex) {
                        _logger.Error(ex, "Заказ доставки {Number}:{Id}. Тестовый сценарий завершился ошибкой: {Error}", order.Number, order.Id, ex.Message);
                    }
                }
                else _logger.Information("Заказ доставки {Number}:{Id}. Тестовый сценарий не обнаружен для команды: {Command}", order.Number, order.Id, command);
            }
            else {
                if (_orderScriptDict.TryGetValue(command, out var action)) {
                    _logger.Information("Заказ зала {Number}:{Id}. Обнаружен тестовый сценарий для команды: {Command}", order.Number, order.Id, command);
                    try {
                        action(order);
                        _logger.Information("Заказ зала {Number}:{Id}. Удяляем команду из комментария заказа.", order.Number, order.Id);
                        ClearCommand(order, command);
                    }
                    catch (Exception ex) {
                        _logger.Error(ex, "Заказ зала {Number}:{Id}. Тестовый сценарий завершился ошибкой: {Error}", order.Number, order.Id, ex.Message);
                    }
                }
                else _logger.Information("Заказ зала {Number}:{Id}. Тестовый сценарий не обнаружен для команды: {Command}", order.Number, order.Id, command);
            }
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// Опытный (проб) Сценарий (скрипт) для демонстрации возможности
        /// </summary>
        /// <param name="order">Текущий заказ зала</param>
        private void ExampleScript(IOrder order) {
            _logger.Warning("Заказ зала {Number}:{Id}. Запущен тестовый сценарий для примера.", order.Number, order.Id);
        }

        //---------------------------------------------------------------------------

        private readonly ILogger _logger;
        /// <summary>
        /// _orderStatusService performs the status transitions used by StatusChangeScript, while
        /// _operationService and _credentials are used to reload orders and edit comments.
        /// </summary>
        private readonly IOperationService _operationService;
        private readonly IOrderStatusService _orderStatusService;
        private readonly ICredentials _credentials;

        //---------------------------------------------------------------------------

        /// <summary>
        /// Опытный (проб) Сценарий (скрипт) для демонстрации возможности
        /// </summary>
        /// <param name="deliveryOrder">Текущий заказ доставки</param>
        private void ExampleScript(IDeliveryOrder deliveryOrder) {
            _logger.Warning("Заказ доставки {Number}:{Id}. Запущен тестовый сценарий для примера.", deliveryOrder.Number, deliveryOrder.Id);
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// Сценарий (скрипт) выполняющий все статусные проводки заказа доставки кроме выдачи 
        /// </summary>
        /// <param name="deliveryOrder">Текущий заказ доставки</param>
        private void StatusChangeScript(IDeliveryOrder deliveryOrder) {
            // Each TrySet call logs its error and returns false instead of throwing, and the
            // results are not checked here, so the script goes on through all three steps. Only
            // the courier check below throws.
            _logger.Information("Заказ доставки {Number}:{Id}. Запущен тестовый сценарий с проведением заказа по всем статусам.", deliveryOrder.Number, deliveryOrder.Id);

            // Courier deliveries (DeliveryByCourier) are skipped, since this API can't deliver and
            // close them; the skip throws, so the command stays in the comment.
            if (deliveryOrder.OrderType?.OrderServiceType == OrderServiceTypes.DeliveryByCourier) {
                _logger.Information("Заказ доставки {Number}:{Id}. Для данного заказа выполенние сценария пропускается: заказ доставки курьером в V7 версии API доставить и закрыть не возможно.", deliveryOrder.Number, deliveryOrder.Id);
                throw new NotSupportedException("Заказ доставки курьером не может быть доставлен и закрыт через API.");
            }

            _logger.Information("Заказ доставки {Number}:{Id}. Оправка в готовку.", deliveryOrder.Number, deliveryOrder.Id);
            _orderStatusService.TrySetCookingStatus(deliveryOrder, _operationService);
            // Pause blocks this thread for 40 s, so a full run takes at least 80 s plus up to 25 s
            // of retry waits per step.
            Pause();

            _logger.Information("Заказ доставки {Number}:{Id}. Помечаем заказ как приготовлен.", deliveryOrder.Number, deliveryOrder.Id);
            _orderStatusService.TrySetServedStatus(deliveryOrder, _operationService);
            Pause();

            _logger.Information("Заказ доставки {Number}:{Id}. Закрываем заказ.", deliveryOrder.Number, deliveryOrder.Id);
            // Closing follows served directly through PayOrder; TrySetSendingStatus is not called
            // in this scenario.
            _orderStatusService.TrySetClosedStatus(deliveryOrder, _operationService);
            _logger.Warning("Заказ доставки {Number}:{Id}. Тестовый сценарий с проведением заказа по всем статусам завершен.", deliveryOrder.Number, deliveryOrder.Id);
        }

        //---------------------------------------------------------------------------

        private string FindCommandFromComment(IOrder order) {
            // Trims and lowercases the comment, then returns the first key of the matching table,
            // in dictionary enumeration order, that appears anywhere in it. Example: "  Please
            // %_Example_Script now" becomes "please %_example_script now", which contains
            // "%_example_script", so that key is returned. With no match, the normalized comment
            // itself is returned.
            var command = order.Comment.Trim().ToLower();
                
            if (order is IDeliveryOrder) {
                foreach (var key in _deliveryOrderScriptDict.Keys)
                    if (command.Contains(key)) {
                        _logger.Information("Заказ доставки {Number}:{Id}. В комментарии {Comment} обнаружена команда: {Command}", order.Number, order.Id, command, key);
                        return key;
                    }
                _logger.Information("Заказ доставки {Number}:{Id}. В комментарии {Comment} не обнаружена команда. Список доступных команд для заказа доставки: {Commands}", order.Number, order.Id, command, _deliveryOrderScriptDict.Keys);
            }
            else {
                foreach (var key in _orderScriptDict.Keys)
                    if (command.Contains(key)) {
                        _logger.Information("Заказ зала {Number}:{Id}. В комментарии {Comment} обнаружена команда: {Command}", order.Number, order.Id, command, key);
                        return key;
                    }
                _logger.Information("Заказ зала {Number}:{Id}. В комментарии {Comment} не обнаружена команда. Список доступных команд для заказа зала: {Commands}", order.Number, order.Id, command, _orderScriptDict.Keys);
            }

            return command;
        }

        //---------------------------------------------------------------------------

        private void ClearCommand(IOrder order, string command) {
            // Removes every occurrence of the command in any letter case, not just the first, and
            // keeps the rest of the comment as written.
            var newComment = Regex.Replace(order.Comment, Regex.Escape(command), string.Empty, RegexOptions.IgnoreCase);
            // For the example above, the new comment is "  Please  now". Delivery and hall
            // comments go through different API calls, and each is given a freshly reloaded order,
            // not the one read at the start.
            if (order is IDeliveryOrder deliveryOrder)
                _operationService.ChangeDeliveryComment(newComment, deliveryOrder.GetCurrentVersion(_operationService), _credentials);
            else
                _operationService.ChangeOrderComment(newComment, order.GetCurrentVersion(_operationService), _credentials);
        }

        //---------------------------------------------------------------------------

        private void Pause() {
            // Thread.Sleep holds the calling thread for the full 40 s, and nothing here cancels
            // it.
            Thread.Sleep(TimeSpan.FromSeconds(40));
        }

        //---------------------------------------------------------------------------

        private readonly Dictionary<string, Action<IOrder>> _orderScriptDict;
        /// <summary>
        /// Maps lowercase command words to delivery scenarios; it is filled once in the constructor
        /// and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, Action<IDeliveryOrder>> _deliveryOrderScriptDict;
    }
}
