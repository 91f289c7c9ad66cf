using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes date pickers (day, month and year dropdowns) with a label and an error message.
    /// </summary>
    public static class DatePickerFactory
    {
        public static UIDatePicker Create(Transform parent, string label, string errorMessage)
        {
            UIDatePicker datePicker = UIRect.Create<UIDatePicker>(parent);
            datePicker.LabelText = label;
            datePicker.ErrorMessageText = errorMessage;
            datePicker.NotSelectedBackgroundColor = Colors.White70;
            datePicker.SelectedBackgroundColor = Colors.White;
            datePicker.NotSelectedForegroundColor = Colors.Black;
            datePicker.SelectedForegroundColor = Colors.Black;
            return datePicker;
        }
    }
}
