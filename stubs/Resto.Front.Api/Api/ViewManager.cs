// Stand-in for the POS front host's plug-in API (Resto.Front.Api): the view manager a plug-in
// shows popups and dialogs with, the dialog settings and results, and the receipt printer handle.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.UI
{
    public enum ButtonWidth
    {
        Auto,
        Double
    }

    public interface IReceiptPrinter
    {
    }

    /// <summary>
    /// The host API's view manager offers more popups and dialogs than these six.
    /// </summary>
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
        void ShowErrorPopup(string message, string title = null);
        bool ShowOkCancelPopup(string title, string message, string okButtonText = null, string cancelButtonText = null);
        int ShowChooserPopup(string header, IReadOnlyList<string> options, int defaultOptionIndex = -1, ButtonWidth maximumWidth = ButtonWidth.Auto, string details = null);
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes type, decimal? initialValue = null);
        IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings, string initialText = null, string details = null);
    }
}

namespace Resto.Front.Api.Data.View
{
    public sealed class ExtendedInputDialogSettings
    {
        public NumericInputMode NumericInputMode { get; set; }
        public string TabTitleNumericString { get; set; }
        public decimal? MaxDecimalValue { get; set; }
        public bool EnableBarcode { get; set; }
        public string TabTitleBarcode { get; set; }
        public bool EnableCardSlider { get; set; }
        public bool EnablePhone { get; set; }
    }

    public enum NumericInputMode
    {
        None,
        Decimal
    }

    [Flags]
    public enum InputDialogTypes
    {
        Number = 1
    }

    public interface IInputDialogResult
    {
    }

    public sealed class NumberInputDialogResult : IInputDialogResult
    {
        internal NumberInputDialogResult(decimal number) => Number = number;
        public decimal Number { get; }
    }

    public sealed class DecimalInputDialogResult : IInputDialogResult
    {
        internal DecimalInputDialogResult(decimal value) => Decimal = value;
        public decimal Decimal { get; }
    }

    public sealed class CardInputDialogResult : IInputDialogResult
    {
        internal CardInputDialogResult(string track2) => Track2 = track2;
        public string Track2 { get; }
    }
}
