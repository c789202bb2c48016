/*
 * Checks the resource classes in Common's assembly. Every public static string property of any
 * type there must yield non-empty text, a culture without its own resource file must fall back to
 * English, and a format string must take both of its arguments.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using FanControl.Resources;
using Xunit;

namespace FanControl.Tests.Resources
{
    public class JsonResourcesTests
    {
        [Fact]
        public void EveryStringProperty_OfEveryResourceClass_HasText()
        {
            // Static properties are read with a null target, and each empty one is listed as
            // Type.Property so a failure names it.
            var empty = typeof(Common).Assembly.GetTypes()
                .SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                .Where(property => property.PropertyType == typeof(string))
                .Where(property => string.IsNullOrEmpty((string)property.GetValue(null)))
                .Select(property => $"{property.DeclaringType.Name}.{property.Name}");

            Assert.Empty(empty);
        }

        [Fact]
        public void CultureWithoutFile_FallsBackToEnglish()
        {
            Common.Culture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal("Cancel", Common.Cancel);
            }
            finally
            {
                // Reset in finally so the French culture does not leak into other tests.
                Common.Culture = null;
            }
        }

        [Fact]
        public void FormattedString_TakesItsArguments()
        {
            var text = string.Format(ControlCard.InvalidCalibrationError, "CPU Fan", "Curve 1");

            Assert.Contains("CPU Fan", text);
            Assert.Contains("Curve 1", text);
        }
    }
}
