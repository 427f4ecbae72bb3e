// Stand-in for the front's plug-in API (Resto.Front.Api), which NuGet does not serve: only the
// members that the plug-in and the SDK stand-in call. FrontHost.cs holds the in-memory front.
namespace Resto.Front.Api {
    using System;
    using System.Collections.Generic;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;

    public interface IFrontPlugin : IDisposable {
    }

    //---------------------------------------------------------------------------

    /// <summary>
    /// Set by the front before it creates the plug-in.
    /// </summary>
    public static class PluginContext {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    //---------------------------------------------------------------------------

    public interface ILog {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface INotificationService {
        IObservable<IOrder> OrderChanged { get; }
    }

    public interface IPluginIntegrationService {
        string GetConfigsDirectoryPath();
    }

    //---------------------------------------------------------------------------

    public interface IOperationService {
        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IUser> GetUsers();
        void AddNotificationMessage(string message);
        ICredentials AuthenticateByPin(string pin);
        void SendOrderToKitchen(ICredentials credentials, IOrder order);
        void ServeOrder(ICredentials credentials, IOrder order);
        void PrepareDeliveryForSending(ICredentials credentials, IDeliveryOrder order, bool printDocuments);
        void ChangeDeliveryCourier(bool force, IDeliveryOrder order, IUser courier, ICredentials credentials);
        void SendDelivery(ICredentials credentials, IDeliveryOrder order);
        void PayOrder(ICredentials credentials, IOrder order, IPaymentType paymentType);
        void ChangeDeliveryComment(string comment, IDeliveryOrder order, ICredentials credentials);
        void ChangeOrderComment(string comment, IOrder order, ICredentials credentials);
    }
}

namespace Resto.Front.Api.Attributes {
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions {
    using System;

    public class EntityAlreadyInUseException : Exception {
        public EntityAlreadyInUseException(string message) : base(message) {
        }
    }
}

namespace Resto.Front.Api.Data.Orders {
    using System;
    using Resto.Front.Api.Data.Organization;

    public interface IOrder {
        Guid Id { get; }
        int Number { get; }
        string Comment { get; }
        OrderStatus Status { get; }
    }

    public interface IDeliveryOrder : IOrder {
        IUser Courier { get; }
        IOrderType OrderType { get; }
    }

    public interface IOrderType {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderServiceTypes { Common, DeliveryByCourier, DeliveryByClient }

    public enum OrderStatus { New, Cooking, Served, ReadyForSending, Sent, Closed }
}

namespace Resto.Front.Api.Data.Organization {
    using System;

    public interface IUser {
        Guid Id { get; }
        string Name { get; }
        UserType Type { get; }
    }

    public enum UserType { Employee, DeliveryCourier }
}

namespace Resto.Front.Api.Data.Security {
    public interface ICredentials {
    }
}

namespace Resto.Front.Api.Data.Payments {
    public interface IPaymentType {
    }
}

namespace Resto.Front.Api.Extensions {
    using Resto.Front.Api.Data.Orders;

    public static class OrderExtensions {
        /// <summary>
        /// The order as the front holds it now.
        /// </summary>
        public static T GetCurrentVersion<T>(this T order, IOperationService operationService) where T : IOrder
            => (T)operationService.GetOrderById(order.Id);
    }
}
