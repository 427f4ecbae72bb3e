// Stand-in for the front itself: an in-memory front that holds orders, users and shifts, applies
// the operations the plug-in calls, publishes every change and stands in for the licence server.
namespace Resto.Front.Api {
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;

    public sealed class FrontHost : IOperationService, INotificationService, IPluginIntegrationService, ILog {
        private readonly object _lock = new object();
        private readonly string _configsDirectory;
        private readonly Dictionary<Guid, Order> _orders = new Dictionary<Guid, Order>();
        private readonly List<IUser> _users = new List<IUser>();
        private readonly HashSet<Guid> _openShifts = new HashSet<Guid>();
        private readonly HashSet<Guid> _openEditors = new HashSet<Guid>();
        private readonly List<string> _messages = new List<string>();
        private readonly Subject<IOrder> _orderChanged = new Subject<IOrder>();

        //---------------------------------------------------------------------------

        public FrontHost(string configsDirectory) {
            _configsDirectory = configsDirectory;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        //---------------------------------------------------------------------------

        /// <summary>
        /// The licence server's answer: this stand-in grants no module.
        /// </summary>
        public bool IsModuleLicensed(int moduleId) => false;

        //---------------------------------------------------------------------------

        /// <summary>
        /// What AddNotificationMessage showed the cashier.
        /// </summary>
        public IReadOnlyList<string> Messages {
            get { lock (_lock) return _messages.ToArray(); }
        }

        //---------------------------------------------------------------------------

        public IUser AddUser(string name, UserType type) {
            var user = new User { Id = Guid.NewGuid(), Name = name, Type = type };
            lock (_lock) _users.Add(user);
            return user;
        }

        public void OpenPersonalShift(IUser user) {
            lock (_lock) _openShifts.Add(user.Id);
        }

        //---------------------------------------------------------------------------

        public IOrder CreateOrder(string comment) => Add(new Order { Comment = comment });

        public IDeliveryOrder CreateDeliveryOrder(string comment, OrderServiceTypes serviceType)
            => (IDeliveryOrder)Add(new DeliveryOrder { Comment = comment, OrderType = new OrderType { OrderServiceType = serviceType } });

        private IOrder Add(Order order) {
            lock (_lock) {
                order.Id = Guid.NewGuid();
                order.Number = _orders.Count + 1;
                _orders.Add(order.Id, order);
                _orderChanged.OnNext(order);
            }
            return order;
        }

        //---------------------------------------------------------------------------

        public void OpenEditor(Guid orderId) {
            lock (_lock) _openEditors.Add(orderId);
        }

        public void CloseEditor(Guid orderId) {
            lock (_lock) _openEditors.Remove(orderId);
        }

        //---------------------------------------------------------------------------

        public IObservable<IOrder> OrderChanged => _orderChanged;

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public void Info(string message) => Console.WriteLine("INFO " + message);

        public void Warn(string message) => Console.WriteLine("WARN " + message);

        public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + Environment.NewLine + exception);

        //---------------------------------------------------------------------------

        public IOrder GetOrderById(Guid orderId) {
            lock (_lock) return _orders[orderId];
        }

        public IReadOnlyList<IUser> GetUsers() {
            lock (_lock) return _users.ToArray();
        }

        public void AddNotificationMessage(string message) {
            lock (_lock) _messages.Add(message);
        }

        /// <summary>
        /// Sign-in stand-in: any PIN signs in.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => new Credentials();

        //---------------------------------------------------------------------------

        public void SendOrderToKitchen(ICredentials credentials, IOrder order) => Change(order, item => item.Status = OrderStatus.Cooking);

        public void ServeOrder(ICredentials credentials, IOrder order) => Change(order, item => item.Status = OrderStatus.Served);

        public void PrepareDeliveryForSending(ICredentials credentials, IDeliveryOrder order, bool printDocuments)
            => Change(order, item => item.Status = OrderStatus.ReadyForSending);

        public void ChangeDeliveryCourier(bool force, IDeliveryOrder order, IUser courier, ICredentials credentials) => Change(order, item => {
            if (courier.Type != UserType.DeliveryCourier || !_openShifts.Contains(courier.Id))
                throw new InvalidOperationException($"Пользователь {courier.Name} не курьер с открытой личной сменой.");
            ((DeliveryOrder)item).Courier = courier;
        });

        public void SendDelivery(ICredentials credentials, IDeliveryOrder order) => Change(order, item => {
            if (((DeliveryOrder)item).Courier is null) throw new InvalidOperationException("Доставке не назначен курьер.");
            item.Status = OrderStatus.Sent;
        });

        public void PayOrder(ICredentials credentials, IOrder order, IPaymentType paymentType) => Change(order, item => {
            if ((item as DeliveryOrder)?.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier)
                throw new InvalidOperationException("Доставку курьером нельзя закрыть через этот API.");
            item.Status = OrderStatus.Closed;
        });

        public void ChangeDeliveryComment(string comment, IDeliveryOrder order, ICredentials credentials) => Change(order, item => item.Comment = comment);

        public void ChangeOrderComment(string comment, IOrder order, ICredentials credentials) => Change(order, item => item.Comment = comment);

        //---------------------------------------------------------------------------

        /// <summary>
        /// Applies the change to a copy of the order as the front holds it now, keeps the copy as
        /// the order's new version and publishes it; a change that throws leaves the order as it was.
        /// </summary>
        private void Change(IOrder order, Action<Order> change) {
            lock (_lock) {
                if (_openEditors.Contains(order.Id))
                    throw new EntityAlreadyInUseException($"Заказ {order.Number} открыт в редакторе.");
                var version = _orders[order.Id].Copy();
                change(version);
                _orders[order.Id] = version;
                _orderChanged.OnNext(version);
            }
        }

        //---------------------------------------------------------------------------

        private class Order : IOrder {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public string Comment { get; set; }
            public OrderStatus Status { get; set; }

            public Order Copy() => (Order)MemberwiseClone();
        }

        private sealed class DeliveryOrder : Order, IDeliveryOrder {
            public IUser Courier { get; set; }
            public IOrderType OrderType { get; set; }
        }

        private sealed class OrderType : IOrderType {
            public OrderServiceTypes OrderServiceType { get; set; }
        }

        private sealed class User : IUser {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public UserType Type { get; set; }
        }

        private sealed class Credentials : ICredentials {
        }
    }
}
