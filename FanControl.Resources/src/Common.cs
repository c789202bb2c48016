/*
 * Exposes a fixed set of short interface words as static read-only properties. Each property
 * passes a literal key and the shared static Culture to one JsonResourceManager bound to the
 * Common JSON resource. No state exists besides that manager and Culture, so the only order that
 * matters is assigning Culture before reading a property when a specific language is wanted.
 * Callers keep the returned string rather than the property, so text already placed in the
 * interface stays as it was when Culture changes later.
 */
using System.Globalization;

namespace FanControl.Resources
{
    /// <summary>
    /// Shared words such as buttons and labels. Each property performs a fresh lookup against the
    /// Common JSON, so the result always reflects the current Culture value.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// The resource manager is created once, when the class is first used. The string must
        /// equal the embedded resource's manifest name.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.Common.Common.json");
        /// <summary>
        /// Null is passed straight through to GetString. Whatever the manager does with a null
        /// culture applies to every property in this class.
        /// </summary>
        public static CultureInfo Culture { get; set; } = null;
        /// <summary>
        /// Every getter in this class has the same shape: a key literal equal to the property name,
        /// the static Culture read at call time, and no caching or fallback. Any handling of a
        /// missing key therefore comes from GetString alone.
        /// </summary>
        public static string Add
        {
            get
            {
                // Culture is a static shared by all threads and is read here without locking. If
                // it is reassigned while other threads read these properties, some of them can get
                // text for the old culture and others for the new one.
                return _manager.GetString("Add", Culture);
            }
        }
        public static string Browse
        {
            get
            {
                return _manager.GetString("Browse", Culture);
            }
        }
        public static string Cancel
        {
            get
            {
                return _manager.GetString("Cancel", Culture);
            }
        }
        public static string Clear
        {
            get
            {
                return _manager.GetString("Clear", Culture);
            }
        }
        public static string Close
        {
            get
            {
                return _manager.GetString("Close", Culture);
            }
        }
        public static string Configurations
        {
            get
            {
                return _manager.GetString("Configurations", Culture);
            }
        }
        public static string Continue
        {
            get
            {
                return _manager.GetString("Continue", Culture);
            }
        }
        public static string Delete
        {
            get
            {
                return _manager.GetString("Delete", Culture);
            }
        }
        public static string Discard
        {
            get
            {
                return _manager.GetString("Discard", Culture);
            }
        }
        public static string Edit
        {
            get
            {
                return _manager.GetString("Edit", Culture);
            }
        }
        public static string Error
        {
            get
            {
                return _manager.GetString("Error", Culture);
            }
        }
        public static string Exit
        {
            get
            {
                return _manager.GetString("Exit", Culture);
            }
        }
        public static string Hide
        {
            get
            {
                return _manager.GetString("Hide", Culture);
            }
        }
        public static string Info
        {
            get
            {
                return _manager.GetString("Info", Culture);
            }
        }
        public static string Install
        {
            get
            {
                return _manager.GetString("Install", Culture);
            }
        }
        /// <summary>
        /// Installing is its own key, not a suffix added to the Install text, so both forms need
        /// separate JSON entries.
        /// </summary>
        public static string Installing
        {
            get
            {
                return _manager.GetString("Installing", Culture);
            }
        }
        public static string Load
        {
            get
            {
                return _manager.GetString("Load", Culture);
            }
        }
        /// <summary>
        /// The property name and the key string must match exactly. Renaming the property without
        /// renaming the key keeps the old JSON entry in use.
        /// </summary>
        public static string Name
        {
            get
            {
                return _manager.GetString("Name", Culture);
            }
        }
        public static string Next
        {
            get
            {
                return _manager.GetString("Next", Culture);
            }
        }
        public static string No
        {
            get
            {
                return _manager.GetString("No", Culture);
            }
        }
        /// <summary>
        /// This exact literal, written as one word, is what GetString receives, so the JSON entry
        /// has to use the same spelling.
        /// </summary>
        public static string NotNow
        {
            get
            {
                return _manager.GetString("NotNow", Culture);
            }
        }
        public static string Ok
        {
            get
            {
                return _manager.GetString("Ok", Culture);
            }
        }
        public static string Open
        {
            get
            {
                return _manager.GetString("Open", Culture);
            }
        }
        public static string Refresh
        {
            get
            {
                return _manager.GetString("Refresh", Culture);
            }
        }
        /// <summary>
        /// Refreshing is a separate key from Refresh, so the two forms are translated independently
        /// and one never falls back to the other here.
        /// </summary>
        public static string Refreshing
        {
            get
            {
                return _manager.GetString("Refreshing", Culture);
            }
        }
        public static string Reset
        {
            get
            {
                return _manager.GetString("Reset", Culture);
            }
        }
        public static string Save
        {
            get
            {
                return _manager.GetString("Save", Culture);
            }
        }
        /// <summary>
        /// A short unit label, looked up like any other key.
        /// </summary>
        public static string SecondUnit
        {
            get
            {
                return _manager.GetString("SecondUnit", Culture);
            }
        }
        public static string Success
        {
            get
            {
                return _manager.GetString("Success", Culture);
            }
        }
        public static string Support
        {
            get
            {
                return _manager.GetString("Support", Culture);
            }
        }
        public static string Warning
        {
            get
            {
                return _manager.GetString("Warning", Culture);
            }
        }
        /// <summary>
        /// Yes and No are independent lookups. They appear in the same language only because both
        /// read the same Culture value at the moment they are called.
        /// </summary>
        public static string Yes
        {
            get
            {
                return _manager.GetString("Yes", Culture);
            }
        }
    }
}
