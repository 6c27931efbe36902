// Stand-in for the POS front host's plug-in API (Resto.Front.Api): exceptions plug-ins throw or
// catch, the plug-in attributes (the licence module id is checked by the real host only) and the
// API's extension methods.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>Thrown by a payment system to fail a payment action; the host shows the message.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool showMessage = true) : base(message)
        {
        }
    }

    /// <summary>Thrown when an entity was changed by someone else since it was read.</summary>
    public class EntityModifiedException : Exception
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module the plug-in needs; the real host checks it, this stand-in does not.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class ViewManagerExtensions
    {
        /// <summary>Chooser over any items: shows each item's text and returns the chosen item, or default when cancelled.</summary>
        public static T ShowChooserPopup<T>(this IViewManager viewManager, string header, IReadOnlyList<T> options, Func<T, string> optionText, T defaultOption = default, ButtonWidth maximumWidth = ButtonWidth.Auto)
        {
            var texts = options.Select(optionText).ToList();
            var defaultIndex = -1;
            for (var i = 0; i < options.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(options[i], defaultOption))
                {
                    defaultIndex = i;
                    break;
                }
            }

            var index = viewManager.ShowChooserPopup(header, texts, defaultIndex, maximumWidth);
            return index < 0 ? default : options[index];
        }
    }

    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.GetService(typeof(T));
        }
    }
}
