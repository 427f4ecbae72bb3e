/*
 * Moves iiko orders through the cooking, served, sending and closed states, running each operation
 * under one shared retry policy that retries only EntityAlreadyInUseException. Each Try method
 * runs its work under that policy and turns any failure that is left into a logged error and a
 * false result, not an exception. The sending path also picks a courier. It caches the first user
 * who could be assigned in the shared IAppCache so that later deliveries skip the search.
 */
namespace Plugin.App.Services {
    using System;
    using System.Linq;
    using Plugin.App.Extensions;
    using Plugin.App.Interfaces;
    using Plugin.Sdk.Extensions;
    using JetBrains.Annotations;
    using LazyCache;
    using Polly;
    using Polly.Retry;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.Extensions;
    using Serilog;

    //---------------------------------------------------------------------------

    public class OrderStatusService : IOrderStatusService {
        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly IAppCache _appCache;
        /// <summary>
        /// Built once and shared by all Try methods: Polly retries 5 times at a fixed 5 s, so one
        /// call makes up to 6 attempts and waits up to 25 s before the exception reaches the catch.
        /// </summary>
        private readonly RetryPolicy _retryPolicy;

        //---------------------------------------------------------------------------

        public OrderStatusService(ILogger logger, ICredentials credentials, IAppCache appCache, IOperationService operationService) {
            _logger = logger;
            _credentials = credentials;
            _appCache = appCache;
            // The retry notification uses the operationService given to this constructor, not the
            // one passed into each Try method. Each retry logs the exception type and message,
            // then asks the user to leave the order editor.
            _retryPolicy = Policy.Handle<EntityAlreadyInUseException>().WaitAndRetry(
                retryCount: 5,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(5),
                onRetry: (ex, timeSpan, retryNumber, context) => {
                    _logger.Information(
                        messageTemplate: "Не удалось произвести изменение заказа. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
                        ex.GetType(),
                        ex.Message,
                        timeSpan,
                        retryNumber);
                    operationService.AddNotificationMessage("Заказ в данный момент обрабатывается плагином. Пожалуйста выйдете с окна редактора заказа.");
                });
        }

        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public bool TrySetCookingStatus(IOrder order, IOperationService operationService) {
            try {
                // The whole lambda runs again on each retry. An exception of any other type, or
                // one still thrown after the last retry, is logged and reported as false.
                _retryPolicy.Execute(() => order.DoCooking(_logger, operationService, _credentials));
                return true;
            }
            catch (Exception e) {
                _logger.Error(e, e.Message);
                return false;
            }
        }

        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public bool TrySetServedStatus(IOrder order, IOperationService operationService) {
            try {
                // Same pattern as TrySetCookingStatus, using DoServed.
                _retryPolicy.Execute(() => order.DoServed(_logger, operationService, _credentials));
                return true;
            }
            catch (Exception e) {
                _logger.Error(e, e.Message);
                return false;
            }
        }

        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public bool TrySetSendingStatus(IDeliveryOrder order, IOperationService operationService) {
            try {
                _retryPolicy.Execute(() => {
                    // The order is reloaded before each step so every operation gets the latest
                    // revision, not the one read before the previous change. A retry starts again
                    // from this reload and PrepareDeliveryForSending.
                    order = order.GetCurrentVersion(operationService);
                    operationService.PrepareDeliveryForSending(_credentials, order, false);
                    // The courier found for the first order is cached under one fixed key and
                    // reused for all later orders. A null result is not kept, so the next delivery
                    // searches again; it throws, and because that exception is not an
                    // EntityAlreadyInUseException it is not retried.
                    var courier = _appCache.GetOrAdd(
                        "DefaultCourier",
                        () => FindDeliveryCourier(order, operationService)
                    );
                    if (courier is null) {
                        _appCache.Remove("DefaultCourier");
                        throw new Exception("Для отправки доставки не был найден курьер.");
                    }

                    order = order.GetCurrentVersion(operationService);
                    // A courier already set on the order is kept; the cached courier is applied
                    // only when none is assigned.
                    if (order.Courier is null) operationService.ChangeDeliveryCourier(false, order, courier, _credentials);

                    order = order.GetCurrentVersion(operationService);
                    operationService.SendDelivery(_credentials, order);
                });
                return true;
            }
            catch (Exception e) {
                _logger.Error(e, e.Message);
                return false;
            }
        }

        //---------------------------------------------------------------------------

        [UsedImplicitly]
        public bool TrySetClosedStatus(IDeliveryOrder order, IOperationService operationService) {
            try {
                _retryPolicy.Execute(() => {
                    order = order.GetCurrentVersion(operationService);
                    // The reload sits inside the lambda, so each retry pays the newest revision.
                    operationService.PayOrder(_credentials, order, null);
                });
                return true;
            }
            catch (Exception e) {
                _logger.Error(e, e.Message);
                return false;
            }
        }

        //---------------------------------------------------------------------------

        private IUser FindDeliveryCourier(IDeliveryOrder order, IOperationService operationService) {
            // Tries each DeliveryCourier user in the order GetUsers returns them by assigning that
            // user to this order. The first assignment that does not throw wins, and that user is
            // returned already set on the order. Failures are logged and the next user is tried.
            // Null means there are no couriers or none could be assigned.
            _logger.Information("Вызван метод поиска курьера в списке пользователей.");
            var couriers = operationService.GetUsers().Where(item => item.Type == UserType.DeliveryCourier);
            foreach (var user in couriers) {
                try {
                    _logger.Information("Обрабатывается пользователь {Id} с именем {Name}.", user.Id, user.Name);
                    order = order.GetCurrentVersion(operationService);
                    // A successful call leaves this user assigned to the order, which is why
                    // TrySetSendingStatus checks order.Courier before assigning again.
                    operationService.ChangeDeliveryCourier(false, order, user, _credentials);
                    _logger.Information("Пользователь {Id} с именем {Name} определен как курьер.", user.Id, user.Name);
                    return user;
                }
                catch (Exception e) {
                    _logger.Error(e, e.Message);
                }
            }

            return null;
        }
    }
}
