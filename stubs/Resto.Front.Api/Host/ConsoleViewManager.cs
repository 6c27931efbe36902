// Stand-in for the POS front host: popups and dialogs on the console. Every popup and dialog prints
// one line to Console.Out; a dialog then reads its answer with Console.ReadLine() (empty or end of
// input = cancel).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    internal sealed class ConsoleViewManager : IViewManager
    {
        public void ShowOkPopup(string title, string message)
        {
            Console.Out.WriteLine($"[popup] {title}: {message}");
        }

        public void ShowErrorPopup(string message, string title = null)
        {
            Console.Out.WriteLine(title == null ? $"[error popup] {message}" : $"[error popup] {title}: {message}");
        }

        public bool ShowOkCancelPopup(string title, string message, string okButtonText = null, string cancelButtonText = null)
        {
            var answer = Ask($"[confirm] {title}: {message} ({okButtonText ?? "OK"} = y, {cancelButtonText ?? "Cancel"} = n or empty)");
            return !string.IsNullOrEmpty(answer)
                && !answer.Equals("n", StringComparison.OrdinalIgnoreCase)
                && !answer.Equals("no", StringComparison.OrdinalIgnoreCase)
                && !answer.Equals(cancelButtonText ?? "Cancel", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The defaultOptionIndex and maximumWidth arguments are ignored here. An empty answer
        /// gives -1, and a number from 1 to the option count picks by position. Any other text is
        /// matched to an option's own text, and gives -1 when nothing matches.
        /// </summary>
        public int ShowChooserPopup(string header, IReadOnlyList<string> options, int defaultOptionIndex = -1, ButtonWidth maximumWidth = ButtonWidth.Auto, string details = null)
        {
            var list = string.Join(" ", options.Select((o, i) => $"[{i + 1}] {o}"));
            var answer = Ask($"[choose] {header}{(details == null ? "" : " (" + details + ")")}: {list}");
            if (string.IsNullOrEmpty(answer))
            {
                return -1;
            }

            if (int.TryParse(answer, out var number) && number >= 1 && number <= options.Count)
            {
                return number - 1;
            }

            return options.ToList().FindIndex(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The type flags are ignored here, so only a number is read, and an answer that does not
        /// parse gives null.
        /// </summary>
        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes type, decimal? initialValue = null)
        {
            var answer = Ask($"[input] {title} (number{(initialValue.HasValue ? ", shown " + initialValue.Value.ToString(CultureInfo.InvariantCulture) : "")})");
            return TryParseDecimal(answer, out var number) ? new NumberInputDialogResult(number) : null;
        }

        /// <summary>
        /// The initialText and details arguments and the tab titles are ignored here.
        /// </summary>
        public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings, string initialText = null, string details = null)
        {
            var kinds = new List<string>();
            if (settings.NumericInputMode != NumericInputMode.None)
            {
                kinds.Add("decimal");
            }

            if (settings.EnableCardSlider || settings.EnableBarcode)
            {
                kinds.Add("card");
            }

            if (settings.EnablePhone)
            {
                kinds.Add("phone");
            }

            var answer = Ask($"[input] {title}: {subtitle} ({string.Join("|", kinds)})");
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }

            if (settings.NumericInputMode != NumericInputMode.None && TryParseDecimal(answer, out var value))
            {
                if (settings.MaxDecimalValue.HasValue && value > settings.MaxDecimalValue.Value)
                {
                    value = settings.MaxDecimalValue.Value;
                }

                return new DecimalInputDialogResult(value);
            }

            if (settings.EnableCardSlider || settings.EnableBarcode)
            {
                return new CardInputDialogResult(answer);
            }

            return null;
        }

        private static string Ask(string prompt)
        {
            Console.Out.WriteLine(prompt);
            return Console.ReadLine()?.Trim();
        }

        internal static bool TryParseDecimal(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }
    }
}
