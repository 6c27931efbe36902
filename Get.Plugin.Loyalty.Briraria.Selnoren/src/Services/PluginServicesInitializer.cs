/*
 * Wires the plugin into the host at startup and releases it on disposal. Start gathers the order
 * notifications, the settings menu button and the payment system registration into one
 * CompositeDisposable. It then picks the payment type used for point write-offs, registers the
 * external operations client when a service name is configured, and checks that the configured
 * discount type exists. Configuration problems are shown as host error messages rather than
 * thrown, and Dispose releases what the composite holds.
 */
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Plugin.Loyalty.Briraria.Selnoren.Configuration;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Linq;
using System.Reflection;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Get.Component.KioskExternalOperations.Models.Loyalty;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Services;

public class PluginServicesInitializer : IPluginServicesInitializer
{
    private ILoyaltyExternalOperationsProcessor _loyaltyExternalOperationsProcessor;
    private readonly IPaymentProcessor _paymentProcessor;
    private readonly IButtonService _buttonHandler;
    private readonly IOrderHandler _orderHandler;
    private readonly IButtonService _buttonService;
    private readonly ILog _logger;
    /// <summary>
    /// Holds the subscriptions and registrations made in Start; it stays null until Start builds
    /// it, which is why Dispose uses the null-conditional call.
    /// </summary>
    private CompositeDisposable _subscriptions;

    public PluginServicesInitializer(
        ILoyaltyExternalOperationsProcessor loyaltyExternalOperationsProcessor,
        IPaymentProcessor paymentProcessor,
        IButtonService buttonHandler,
        IOrderHandler orderHandler,
        IButtonService buttonService,
        ILog logger
    )
    {
        _loyaltyExternalOperationsProcessor = loyaltyExternalOperationsProcessor;
        _paymentProcessor = paymentProcessor;
        _buttonHandler = buttonHandler;
        _orderHandler = orderHandler;
        _buttonService = buttonService;
        _logger = logger;
    }

    /// <summary>
    /// Each order notification goes to its own IOrderHandler method. Closed orders reach
    /// OnOrderClosed only when they carry non-empty external data under ExternalDataKey, while
    /// deletions and stornos are passed on unfiltered.
    /// </summary>
    public void Start()
    {
        // The payment type, external operations and discount checks run after the subscriptions
        // exist, so an exception in any of them is caught below and leaves the subscriptions in
        // place for Dispose.
        try
        {
            // when order closure, we need to send data to Selnoren Briraria
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.OrderChanged.Select(i => i.Entity).Where(x => x.Status == OrderStatus.Closed).Where(o => !string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(o, SelnorenLoyaltyPlugin.ExternalDataKey))).Subscribe(_orderHandler.OnOrderClosed),
                PluginContext.Notifications.BeforeDeleteOrder.Subscribe(_orderHandler.OrderDeleted),
                PluginContext.Notifications.OrderStorned.Subscribe(_orderHandler.OnReturnOrder),

                // handler to add plugin button to IIKO settings menu (Заказы -> Плагины -> Плагин Swipeek: Настройки)
                PluginContext.Operations.AddButtonToPluginsMenu($"{PluginConfigHelper.PluginName}: Настройки", _buttonHandler.ShowPluginSettings),

                // Используется для регистрации платежной системы
                PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor),
            };

            // при старте плагина необходимо определить тип, которым плагин будет проводить Списание + Удобно иметь тип, который не фискается.
            SelnorenLoyaltyPlugin.PaymentType = GetLoyaltyPaymentType();

            // регистрация ЕКА, проверка, что они заполнены
            if (!string.IsNullOrEmpty(PluginSettingsHelper.ExternalOperationsServiceName))
            {
                // The factory is pointed at the container's GetService before the client is
                // constructed, so instances the component creates through it come from the
                // plugin's container.
                ExternalOperationInstanceFactory.CreateInstance = DependencyInjectionContainer.GetService;

                // for Kiosk Loyalty External Operations
                _ = new ExternalOperationsClient(PluginSettingsHelper.ExternalOperationsServiceName);
            }
            else
            {
                // Without a service name no client is created; the problem is both logged and
                // shown to the user as a host error message.
                _logger.Error("Error registering external operations, please configure the configuration file");
                PluginContext.Operations.AddErrorMessage(Resources.ExternalOpsRegistrationError, PluginConfigHelper.PluginName);
            }

            // при старте плагина проверяем наличие в iiko типа скидки, который указан в конфиге
            if (PluginContext.Operations.GetDiscountTypes().FirstOrDefault(i => i.Id == PluginSettingsHelper.SelnorenDiscountId) == null)
            {
                // No discount type Id matched SelnorenDiscountId; this is only reported, and
                // startup goes on.
                _logger.Error($"SELNOREN DiscountType not found. Id={PluginSettingsHelper.SelnorenDiscountId}");
                PluginContext.Operations.AddErrorMessage(String.Format(Resources.DiscountNotFound, PluginSettingsHelper.SelnorenDiscountId), PluginConfigHelper.PluginName);
            }
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Each loader exception is logged separately, because these hold the individual type
            // load failures.
            foreach (Exception exception in ex.LoaderExceptions)
            {
                PluginContext.Log.Error("Failed loading types from assembly", exception);
            }
        }
        catch (Exception e)
        {
            // Other failures go to the host log rather than to the injected logger.
            PluginContext.Log.Error($"{e}");
        }
    }

    // показывает в логе, какой тип выбрали для Списания, либо ошибкой AddMessage
    private IPaymentType GetLoyaltyPaymentType()
    {
        // Only enabled, non-hidden types of this processor's payment system count as candidates.
        var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey).Where(p => p.IsEnabled && !p.IsHidden).ToList();

        // With none found, the error is shown and SelnorenLoyaltyPlugin.PaymentType becomes null.
        if (paymentTypes.Count == 0)
        {
            PluginContext.Operations.AddErrorMessage(String.Format(Resources.PaymentTypeNotFound, _paymentProcessor.PaymentSystemKey), PluginConfigHelper.PluginName);
            return null;
        }

        // With several candidates the first in returned order is used; three found, for example,
        // logs "Found 3" with the first one's name.
        if (paymentTypes.Count > 1)
        {
            PluginContext.Log.Info($"Found {paymentTypes.Count} active payment type, using first {paymentTypes.First().Name}");
        }

        PluginContext.Log.Info($"Using payment type name:{paymentTypes.First().Name} id:{paymentTypes.First().Id}");
        // The same first element that was logged is returned, and Start stores it in
        // SelnorenLoyaltyPlugin.PaymentType.
        return paymentTypes.First();
    }

    public void Dispose()
    {
        // Disposing the composite disposes each item it holds, which ends the notifications and
        // the menu button and payment system registrations.
        _subscriptions?.Dispose();
    }
}
