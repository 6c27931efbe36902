namespace Get.Front.BrataRex.Localization {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class UIResources {
        
        private static global::System.Resources.ResourceManager resourceManager;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UIResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Get.Front.BrataRex.Localization.UIResources", typeof(UIResources).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Плагин {0} версии {1} успешно запущен.
        /// </summary>
        public static string PluginStarted {
            get {
                return ResourceManager.GetString("PluginStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавление гостя.
        /// </summary>
        public static string AddGuest {
            get {
                return ResourceManager.GetString("AddGuest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при попытке вернуть бонусы на карту {0}.
        /// </summary>
        public static string AddGuesetErrorRefund {
            get {
                return ResourceManager.GetString("AddGuesetErrorRefund", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось добавить гостя.
        /// </summary>
        public static string AddGuestError {
            get {
                return ResourceManager.GetString("AddGuestError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить операцию.
        /// </summary>
        public static string AddGuestFailed {
            get {
                return ResourceManager.GetString("AddGuestFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Найден/добавлен гость ({0}), id {1}.
        /// </summary>
        public static string AddGuestResult {
            get {
                return ResourceManager.GetString("AddGuestResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получение баланса гостя.
        /// </summary>
        public static string CheckBalance {
            get {
                return ResourceManager.GetString("CheckBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Баланс гостя: {0}.
        /// </summary>
        public static string CheckBalanceResult {
            get {
                return ResourceManager.GetString("CheckBalanceResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить операцию.
        /// </summary>
        public static string CheckBalanceFailed {
            get {
                return ResourceManager.GetString("CheckBalanceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гость успешно удален из обрабатываемого заказа..
        /// </summary>
        public static string RemoveGuestSuccess {
            get {
                return ResourceManager.GetString("RemoveGuestSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаление гостя.
        /// </summary>
        public static string RemoveGuest {
            get {
                return ResourceManager.GetString("RemoveGuest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполните сканирование карты гостя..
        /// </summary>
        public static string ScanCard {
            get {
                return ResourceManager.GetString("ScanCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите номер карты гостя..
        /// </summary>
        public static string EnterCardNumber {
            get {
                return ResourceManager.GetString("EnterCardNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установленный формат PIN гостя некорректен. Для работы плагина будет использован формат PIN по умолчанию, пожалуйста, измените формат PIN в настройках модуля вручную..
        /// </summary>
        public static string IncorrectPinFormatSetDefault {
            get {
                return ResourceManager.GetString("IncorrectPinFormatSetDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не верный PIN код.
        /// </summary>
        public static string IncorrectPin {
            get {
                return ResourceManager.GetString("IncorrectPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Url сервиса Лояльности не задан или корректен. Будет использован шаблон адреса по умолчанию.
        /// </summary>
        public static string IncorrectBaseUrlSetDefault {
            get {
                return ResourceManager.GetString("IncorrectBaseUrlSetDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при попытке оплаты.
        /// </summary>
        public static string PayError {
            get {
                return ResourceManager.GetString("PayError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При перезапуске заказ будет повторно отправлен на сервис которую передаст данные в iika.
        /// </summary>
        public static string PayErrorOrderWillBeResentToServiceAfterRestart {
            get {
                return ResourceManager.GetString("PayErrorOrderWillBeResentToServiceAfterRestart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Администратор не пропустил тип оплаты «перерасчет».
        /// </summary>
        public static string PaymentTypeNotFound {
            get {
                return ResourceManager.GetString("PaymentTypeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Администратор добавил несколько типов оплаты &apos;перерасчет&apos;.
        /// </summary>
        public static string PaymentTypesTooMany {
            get {
                return ResourceManager.GetString("PaymentTypesTooMany", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректные настройки типа оплаты &apos;перерасчет&apos;.
        /// </summary>
        public static string PaymentTypeIncorrectlSettings {
            get {
                return ResourceManager.GetString("PaymentTypeIncorrectlSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при добавлении оплаты. Пожалуйста, попробуйте выполнить оплату заново..
        /// </summary>
        public static string PaymentAddErrorTryAgain {
            get {
                return ResourceManager.GetString("PaymentAddErrorTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата успешно добавлена. Бонусы будут зачислены после пересчета заказа..
        /// </summary>
        public static string PaymentAddedAfterUpdateBalance {
            get {
                return ResourceManager.GetString("PaymentAddedAfterUpdateBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос баланса после успешного добавления оплаты завершился ошибкой. Бонусы будут зачислены после сервисного пересчета..
        /// </summary>
        public static string PaymentAddedFailedAfterUpdateBalance {
            get {
                return ResourceManager.GetString("PaymentAddedFailedAfterUpdateBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип &quot;Не задан&quot; не может быть обработан.
        /// </summary>
        public static string PaymentTypeNotSetup {
            get {
                return ResourceManager.GetString("PaymentTypeNotSetup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип должен быть обработан после выбора/добавления гостя..
        /// </summary>
        public static string PaymentTypeCannotBeProcessedWithoutGuest {
            get {
                return ResourceManager.GetString("PaymentTypeCannotBeProcessedWithoutGuest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип не может быть обработан как предоплата..
        /// </summary>
        public static string PaymentTypeCannotBeProcessedAsPrepay {
            get {
                return ResourceManager.GetString("PaymentTypeCannotBeProcessedAsPrepay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверное имя пользователя в конфигурации плагина.
        /// </summary>
        public static string IncorrectUsernameInConfig {
            get {
                return ResourceManager.GetString("IncorrectUsernameInConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный пароль в конфигурации плагина.
        /// </summary>
        public static string IncorrectPasswordInConfig {
            get {
                return ResourceManager.GetString("IncorrectPasswordInConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки плагина лояльности.
        /// </summary>
        public static string PluginSettings {
            get {
                return ResourceManager.GetString("PluginSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ успешно отправлен.
        /// </summary>
        public static string OrderSended {
            get {
                return ResourceManager.GetString("OrderSended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ не был отправлен.
        /// </summary>
        public static string OrderNotSended {
            get {
                return ResourceManager.GetString("OrderNotSended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выгрузка неотправленных ранее заказов.
        /// </summary>
        public static string UnloadNotSendedOrders {
            get {
                return ResourceManager.GetString("UnloadNotSendedOrders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гостя не удалось найти или добавить автоматически.
        /// </summary>
        public static string UnableFindOrAddGuest {
            get {
                return ResourceManager.GetString("UnableFindOrAddGuest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректный формат данных. Пожалуйста, проверьте передаваемый формат и попробуйте снова..
        /// </summary>
        public static string IncorrectCardFormat {
            get {
                return ResourceManager.GetString("IncorrectCardFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при открытии или редактировании настроек плагина..
        /// </summary>
        public static string ErrorOpenOrEditPluginSettings {
            get {
                return ResourceManager.GetString("ErrorOpenOrEditPluginSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возврат бонусов гостю успешно выполнен..
        /// </summary>
        public static string RefundSuccess {
            get {
                return ResourceManager.GetString("RefundSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При возврате бонусов произошла ошибка. Пожалуйста, обратитесь в техническую поддержку навигатора, затем в сервис..
        /// </summary>
        public static string RefundErrorContactTechnicalSupport {
            get {
                return ResourceManager.GetString("RefundErrorContactTechnicalSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При возврате бонусов по неопределенной причине произошла ошибка. Пожалуйста, обратитесь в техническую поддержку..
        /// </summary>
        public static string RefundErrorByOrder {
            get {
                return ResourceManager.GetString("RefundErrorByOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить операцию: невозможно добавить гостя после разделения заказа по кассам..
        /// </summary>
        public static string AddGuestFailedAfterSplitedOrderByCashRegisters {
            get {
                return ResourceManager.GetString("AddGuestFailedAfterSplitedOrderByCashRegisters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос баланса после успешного добавления оплаты завершился ошибкой. Бонусы будут зачислены после сервисного пересчета..
        /// </summary>
        public static string CheckBalanceFailedOnPaymentScreen {
            get {
                return ResourceManager.GetString("CheckBalanceFailedOnPaymentScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет по оплатам {0}.
        /// </summary>
        public static string CafeSessionReportData {
            get {
                return ResourceManager.GetString("CafeSessionReportData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гость не найден в обрабатываемом заказе и оплата будет удалена..
        /// </summary>
        public static string GuestNotFoundInOrderPaymentWillBeRemoved {
            get {
                return ResourceManager.GetString("GuestNotFoundInOrderPaymentWillBeRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ уже был закрыт. Пожалуйста, оплатите разницу с текущей суммы..
        /// </summary>
        public static string OrderClosedEarlierAddPrevPaymentSum {
            get {
                return ResourceManager.GetString("OrderClosedEarlierAddPrevPaymentSum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма заказа меньше минимальной обрабатываемой сервисом суммы.
        /// </summary>
        public static string OrderSumBelowMinPaymentWillNotBeAdded {
            get {
                return ResourceManager.GetString("OrderSumBelowMinPaymentWillNotBeAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплатить бонусами не предоставляется возможным. Оплата будет удалена..
        /// </summary>
        public static string MaxBonusSumZeroPaymentWillBeRemoved {
            get {
                return ResourceManager.GetString("MaxBonusSumZeroPaymentWillBeRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальная сумма бонусов для оплаты, указанная в настройках сервиса равна 0..
        /// </summary>
        public static string MaxBonusSumZero {
            get {
                return ResourceManager.GetString("MaxBonusSumZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальная сумма бонусов для оплаты ({0}) меньше введенной ({1}).
        /// </summary>
        public static string MaxBonusSumLessThanSpecified {
            get {
                return ResourceManager.GetString("MaxBonusSumLessThanSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальная сумма бонусов для оплаты, указанная в настройках сервиса равна 0. Данный способ оплаты будет проигнорирован..
        /// </summary>
        public static string MaxBonusSumZeroPaymentWillNotBeAdded {
            get {
                return ResourceManager.GetString("MaxBonusSumZeroPaymentWillNotBeAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите количество..
        /// </summary>
        public static string EnterQuantity {
            get {
                return ResourceManager.GetString("EnterQuantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверьте внутреннюю сеть..
        /// </summary>
        public static string CheckEthernetConnection {
            get {
                return ResourceManager.GetString("CheckEthernetConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при чтении или получении данных с сервера. Повторите операцию..
        /// </summary>
        public static string ErrorReadingOrReceivingData {
            get {
                return ResourceManager.GetString("ErrorReadingOrReceivingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервер отклонил авторизацию. Пожалуйста, проверьте правильность введенных логина и пароля..
        /// </summary>
        public static string ErrorAuthorizationInService {
            get {
                return ResourceManager.GetString("ErrorAuthorizationInService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задан некорректный URI в настройках. Будет использован адрес по умолчанию..
        /// </summary>
        public static string GetUriFromStringFailedWillUseDefaultValue {
            get {
                return ResourceManager.GetString("GetUriFromStringFailedWillUseDefaultValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить данную операцию. Не все условия соблюдены для выполнения данной операции. Необходимо удалить добавленные типы оплаты..
        /// </summary>
        public static string NeedDeletePaymentNotAllConditionsAreMet {
            get {
                return ResourceManager.GetString("NeedDeletePaymentNotAllConditionsAreMet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество бонусов для списания должно быть целым числом..
        /// </summary>
        public static string BonusesAmountForWritteOffMustBeInteger {
            get {
                return ResourceManager.GetString("BonusesAmountForWritteOffMustBeInteger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ уже был отправлен ранее, но сумма списываемых бонусов не совпадает. Проведенный заказ, получивший бонусы при первичной отправке, нельзя повторно отправить с другим количеством бонусов для списания..
        /// </summary>
        public static string OrderAlreadySentEarlierBonusAmountDoesNotMatch {
            get {
                return ResourceManager.GetString("OrderAlreadySentEarlierBonusAmountDoesNotMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операция списания бонусов успешно завершена..
        /// </summary>
        public static string WriteOffBonusesForOrderSuccess {
            get {
                return ResourceManager.GetString("WriteOffBonusesForOrderSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при чтении или получении данных с сервера..
        /// </summary>
        public static string ErrorReadingOrReceivingDataFromService {
            get {
                return ResourceManager.GetString("ErrorReadingOrReceivingDataFromService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка проверки обновленных настроек..
        /// </summary>
        public static string ErrorСheckingUpdatedSettings {
            get {
                return ResourceManager.GetString("ErrorСheckingUpdatedSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки успешно обновлены..
        /// </summary>
        public static string SettingsUpdatedSuccess {
            get {
                return ResourceManager.GetString("SettingsUpdatedSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при чтении или получении данных с сервера. Проверьте подключение и настройки для доступа..
        /// </summary>
        public static string ErrorReceivingDataFromServiceCheckConnectionAndSettings {
            get {
                return ResourceManager.GetString("ErrorReceivingDataFromServiceCheckConnectionAndSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ не найден. Данные нельзя отправить на сервис..
        /// </summary>
        public static string OrderNotFoundDataWillNotBeSendedToService {
            get {
                return ResourceManager.GetString("OrderNotFoundDataWillNotBeSendedToService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при попытке отправить заказы, отправка которых ранее завершилась ошибкой..
        /// </summary>
        public static string ErrorSendingNotSendedOrdersToService {
            get {
                return ResourceManager.GetString("ErrorSendingNotSendedOrdersToService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма заказа {0}. Вы подтверждаете добавление оплаты типа &quot;Бонусами&quot; со значением {1}?.
        /// </summary>
        public static string WantAddBonusPaymentToOrder {
            get {
                return ResourceManager.GetString("WantAddBonusPaymentToOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Да.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на TalreRex.
        /// </summary>
        public static string LoyaltyServiceName {
            get {
                return ResourceManager.GetString("LoyaltyServiceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Баланс гостя: {0} {1} бонусами ({2} баллов), на кошельке {3} {1}..
        /// </summary>
        public static string BalanceInfo {
            get {
                return ResourceManager.GetString("BalanceInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}, карта {1}, тел. {2}, {3}.
        /// </summary>
        public static string CustomerInfoForSelected {
            get {
                return ResourceManager.GetString("CustomerInfoForSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите сумму (не более {0} {1})..
        /// </summary>
        public static string EnterQuantityWithMaxCurrencySum {
            get {
                return ResourceManager.GetString("EnterQuantityWithMaxCurrencySum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось открыть диалог добавления гостя. Гость не добавлен к заказу №{0}..
        /// </summary>
        public static string ErrorShowDialogGuestWasNotAddedToOrderNum {
            get {
                return ResourceManager.GetString("ErrorShowDialogGuestWasNotAddedToOrderNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось создать или обновить клиента по данным гостя..
        /// </summary>
        public static string FailedCreateClient {
            get {
                return ResourceManager.GetString("FailedCreateClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при получении ответа от сервиса {0}. Проверьте подключение и настройки для доступа..
        /// </summary>
        public static string ErrorRecivingResponseFromLoyaltyService {
            get {
                return ResourceManager.GetString("ErrorRecivingResponseFromLoyaltyService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при обновлении настроек плагина: {0}.
        /// </summary>
        public static string PluginSettingsUpdatingError {
            get {
                return ResourceManager.GetString("PluginSettingsUpdatingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплату в статусе {0} нельзя удалить..
        /// </summary>
        public static string PaymentTypeIncorrectStatusForDelete {
            get {
                return ResourceManager.GetString("PaymentTypeIncorrectStatusForDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при списании бонусов..
        /// </summary>
        public static string BonusRedemptionError {
            get {
                return ResourceManager.GetString("BonusRedemptionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бонусы по заказу №{0} успешно начислены..
        /// </summary>
        public static string BonusAccruredSuccessForOrder {
            get {
                return ResourceManager.GetString("BonusAccruredSuccessForOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось начислить бонусы по заказу №{0}..
        /// </summary>
        public static string BonusAccruredFailedForOrder {
            get {
                return ResourceManager.GetString("BonusAccruredFailedForOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начисленные по заказу №{0} бонусы успешно списаны..
        /// </summary>
        public static string WriteOffAccruredBonusesSuccessForOrder {
            get {
                return ResourceManager.GetString("WriteOffAccruredBonusesSuccessForOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось списать начисленные по заказу №{0} бонусы. Пожалуйста, обратитесь в техническую поддержку..
        /// </summary>
        public static string WriteOffAccruredBonusesErrorForOrder {
            get {
                return ResourceManager.GetString("WriteOffAccruredBonusesErrorForOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата с кошелька по заказу №{0} успешно проведена..
        /// </summary>
        public static string WriteOffWalletSuccessForOrder {
            get {
                return ResourceManager.GetString("WriteOffWalletSuccessForOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при оплате с кошелька..
        /// </summary>
        public static string WalletRedemptionError {
            get {
                return ResourceManager.GetString("WalletRedemptionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возврат средств на кошелек гостя успешно выполнен..
        /// </summary>
        public static string WalletRefundSuccess {
            get {
                return ResourceManager.GetString("WalletRefundSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При возврате средств на кошелек произошла ошибка. Пожалуйста, обратитесь в техническую поддержку..
        /// </summary>
        public static string WalletRefundErrorContactTechnicalSupport {
            get {
                return ResourceManager.GetString("WalletRefundErrorContactTechnicalSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Баланс кошелька гостя равен 0..
        /// </summary>
        public static string MaxWalletSumZero {
            get {
                return ResourceManager.GetString("MaxWalletSumZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Баланс кошелька ({0}) меньше введенной суммы ({1})..
        /// </summary>
        public static string MaxWalletSumLessThanSpecified {
            get {
                return ResourceManager.GetString("MaxWalletSumLessThanSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ уже был отправлен ранее, но сумма оплаты с кошелька не совпадает. Проведенный заказ нельзя повторно отправить с другой суммой оплаты с кошелька..
        /// </summary>
        public static string OrderAlreadySentWalletPaymentAmountDoesNotMatch {
            get {
                return ResourceManager.GetString("OrderAlreadySentWalletPaymentAmountDoesNotMatch", resourceCulture);
            }
        }
    }
}
