// Stand-in for the POS front host: the notifications the host fires when it changes an order, a
// screen or the cafe session. Each subscriber is called in turn; one that throws does not keep the
// others from their call.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    /// <summary>A plain observable the host fires; Fire returns the exceptions the subscribers threw.</summary>
    internal sealed class HostEvent<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers)
            {
                _observers.Add(observer);
            }

            return Disposable.Create(() =>
            {
                lock (_observers)
                {
                    _observers.Remove(observer);
                }
            });
        }

        public List<Exception> Fire(T value)
        {
            IObserver<T>[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }

            var errors = new List<Exception>();
            foreach (var observer in observers)
            {
                try
                {
                    observer.OnNext(value);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }
            }

            return errors;
        }
    }

    internal sealed class HostNotifications : INotificationService
    {
        public HostEvent<EntityChangedEventArgs<IOrder>> OrderChangedEvent { get; } = new HostEvent<EntityChangedEventArgs<IOrder>>();
        public HostEvent<IScreen> ScreenChangedEvent { get; } = new HostEvent<IScreen>();
        public HostEvent<(IOrder order, Guid[] ordersOfOtherCashRegisters, IUser user)> OrderSplittedEvent { get; } = new HostEvent<(IOrder, Guid[], IUser)>();
        public HostEvent<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreenEvent { get; } = new HostEvent<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        public HostEvent<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrderEvent { get; } = new HostEvent<(IOrder, IUser, IViewManager)>();
        public HostEvent<(IOrder order, Guid refundOrderId, IUser user)> OrderStornedEvent { get; } = new HostEvent<(IOrder, Guid, IUser)>();
        public HostEvent<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosingEvent { get; } = new HostEvent<(IReceiptPrinter, IViewManager)>();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => OrderChangedEvent;
        public IObservable<IScreen> ScreenChanged => ScreenChangedEvent;
        public IObservable<(IOrder order, Guid[] ordersOfOtherCashRegisters, IUser user)> OrderSplittedByCashRegisters => OrderSplittedEvent;
        public IObservable<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context)> NavigatingToPaymentScreen => NavigatingToPaymentScreenEvent;
        public IObservable<(IOrder order, IUser user, IViewManager viewManager)> BeforeDeleteOrder => BeforeDeleteOrderEvent;
        public IObservable<(IOrder order, Guid refundOrderId, IUser user)> OrderStorned => OrderStornedEvent;
        public IObservable<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing => CafeSessionClosingEvent;
    }
}
