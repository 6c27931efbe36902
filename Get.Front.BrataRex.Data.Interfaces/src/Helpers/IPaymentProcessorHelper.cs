using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Adds, changes, deletes and processes the bonus payment on an order.
    /// </summary>
    public interface IPaymentProcessorHelper
    {
        bool AddPayment((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, decimal paymentSum);

        /// <summary>
        /// Returns the bonuses written off for a closed order.
        /// </summary>
        void CancelPayment(Guid? orderId, bool removeGuest);

        void ChangePaymentSum(decimal sum, decimal maxSum, IOrder order, IPaymentItem paymentItem, IOperationService operationService, ICredentials credentials, IViewManager viewManager = null);

        void DeletePayment(IOrder order, IPaymentItem paymentItem, IOperationService operationService, ICredentials credentials, IViewManager viewManager = null);

        /// <summary>
        /// Writes the bonus payment off on the loyalty service.
        /// </summary>
        void Pay(IOrder order, IPaymentItem paymentItem, IViewManager viewManager = null);
    }
}
