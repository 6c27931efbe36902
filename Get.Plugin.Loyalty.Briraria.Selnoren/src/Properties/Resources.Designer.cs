namespace Get.Plugin.Loyalty.Briraria.Selnoren.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Get.Plugin.Loyalty.Briraria.Selnoren.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найдена скидка типа id={0}.
        /// </summary>
        internal static string DiscountNotFound {
            get {
                return ResourceManager.GetString("DiscountNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка регистрации ЕКА, выполните настройку файла конфигурации.
        /// </summary>
        internal static string ExternalOpsRegistrationError {
            get {
                return ResourceManager.GetString("ExternalOpsRegistrationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не заполнены необходимые параметры конфигурации.
        /// </summary>
        internal static string InvalidConfigValues {
            get {
                return ResourceManager.GetString("InvalidConfigValues", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найден ни один активный тип оплаты для платежной системы {0}.
        /// </summary>
        internal static string PaymentTypeNotFound {
            get {
                return ResourceManager.GetString("PaymentTypeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, настройте параметры и перезагрузите Iikis.
        /// </summary>
        internal static string PluginStarted {
            get {
                return ResourceManager.GetString("PluginStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка запуска плагина, для продолжения заполните конфигурационный файл и перезапустите Iikis.
        /// </summary>
        internal static string PluginStartupError {
            get {
                return ResourceManager.GetString("PluginStartupError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки успешно сохранены.
        /// </summary>
        internal static string SettingsSaved {
            get {
                return ResourceManager.GetString("SettingsSaved", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошла непредвиденная ошибка.
        /// </summary>
        internal static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
    }
}
