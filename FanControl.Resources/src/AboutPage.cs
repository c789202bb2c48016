/*
 * Serves the About page's display text through static read-only properties, each of which asks one
 * shared JsonResourceManager for the entry whose key equals the property name, passing the current
 * Culture. Nothing is cached here, so every read repeats the lookup and a changed Culture shows up
 * on the next read.
 */
using System.Globalization;

namespace FanControl.Resources
{
    public class AboutPage
    {
        /// <summary>
        /// Created once, on first use of the class; its constructor argument is all that separates
        /// this resource set from those of the sibling classes.
        /// </summary>
        private static JsonResourceManager _manager = new JsonResourceManager("FanControl.Resources.FanControl.i18n.AboutPage.AboutPage.json");
        public static CultureInfo Culture { get; set; } = null;
        public static string Credit
        {
            get
            {
                return _manager.GetString("Credit", Culture);
            }
        }
        public static string Documentation
        {
            get
            {
                return _manager.GetString("Documentation", Culture);
            }
        }
        public static string Donate
        {
            get
            {
                return _manager.GetString("Donate", Culture);
            }
        }
        public static string Email
        {
            get
            {
                return _manager.GetString("Email", Culture);
            }
        }
        public static string EULALicenses
        {
            get
            {
                return _manager.GetString("EULALicenses", Culture);
            }
        }
        public static string OfficialWebsite
        {
            get
            {
                return _manager.GetString("OfficialWebsite", Culture);
            }
        }
        public static string PayPal
        {
            get
            {
                return _manager.GetString("PayPal", Culture);
            }
        }
        public static string Sponsor
        {
            get
            {
                return _manager.GetString("Sponsor", Culture);
            }
        }
        public static string Stripe
        {
            get
            {
                return _manager.GetString("Stripe", Culture);
            }
        }
        /// <summary>
        /// As in every getter, the key literal, not the property name, drives the lookup, so a
        /// rename must change both.
        /// </summary>
        public static string VersionStringFormat
        {
            get
            {
                return _manager.GetString("VersionStringFormat", Culture);
            }
        }
    }
}
