/*
 * Reads and writes private fields by reflection: GetPopup returns the popup a DialogHost keeps in
 * its _popup field, and Fix takes a Popup's private _secHelper object and sets two of its flags to
 * true.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Reflection;
using System.Windows.Controls.Primitives;

namespace FanControl.Domain.Utilities
{
    internal static class PopupFix
    {
        /// <summary>
        /// Gets the popup of the dialog host
        /// </summary>
        public static Popup GetPopup(this DialogHost host)
        {
            return typeof(DialogHost).GetField("_popup", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(host) as Popup;
        }

        public static void Fix(this Popup popup)
        {
            // Popup is passed as the type because reflection on a derived runtime type does not
            // return private fields declared on its base.
            object secHelp = popup.GetHiddenField(typeof(Popup), "_secHelper");
            secHelp.SetHiddenField("_isChildPopupInitialized", true);
            secHelp.SetHiddenField("_isChildPopup", true);
        }

        private static object GetHiddenField(this object container, string fieldName)
        {
            return container.GetHiddenField(container.GetType(), fieldName);
        }

        /// <summary>
        /// A name the type does not declare yields null instead of an exception.
        /// </summary>
        private static object GetHiddenField(this object container, Type containerType, string fieldName)
        {
            object result = null;
            FieldInfo f = containerType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (f != null)
            {
                result = f.GetValue(container);
            }
            return result;
        }

        private static void SetHiddenField(this object container, string fieldName, object value)
        {
            container.SetHiddenField(container.GetType(), fieldName, value);
        }

        /// <summary>
        /// A name the type does not declare leaves the object unchanged.
        /// </summary>
        private static void SetHiddenField(this object container, Type containerType, string fieldName, object value)
        {
            FieldInfo f = containerType.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(container, value);
            }
        }
    }
}
