/*
 * Declares the payment operations for the two payment kinds. Adding, paying and cancelling name
 * the kind through TypePayment, while changing the sum and deleting work from the payment item
 * itself and take staff credentials.
 */
using System;
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Оплата, изменение суммы, удаление и возврат для типов оплаты баллами и кошельком.
    /// </summary>
    public interface IPaymentProcessorHelper
    {
        bool AddPayment((IOrder order, IOperationService operationService, IViewManager viewManager) tuple,
            TypePayment typePayment, decimal paymentSum);

        /// <summary>
        /// The order id may be null; the stored CustomData and the payment kind say what to cancel,
        /// and removeGuest says whether the guest leaves too.
        /// </summary>
        void CancelPayment(Guid? orderId, CustomData customData, TypePayment typePayment, bool removeGuest);

        /// <summary>
        /// The new sum comes with maxSum, the upper bound it is checked against by the
        /// implementation.
        /// </summary>
        void ChangePaymentSum(decimal sum, decimal maxSum, IOrder order, IPaymentItem paymentItem,
            IOperationService operationService, ICredentials credentials, IViewManager viewManager = null);

        void DeletePayment(IOrder order, IPaymentItem paymentItem, IOperationService operationService,
            ICredentials credentials, IViewManager viewManager = null);

        void Pay(IOrder order, IPaymentItem paymentItem, TypePayment typePayment, IViewManager viewManager = null);
    }
}
