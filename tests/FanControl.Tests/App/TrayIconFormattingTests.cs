/*
 * Checks the text and id helpers behind the tray icons by finding the internal type by name in the
 * program's assembly and invoking its public static methods through reflection, so each test names
 * its method as a string and casts the returned object.
 */
using System;
using System.Reflection;
using Xunit;

namespace FanControl.Tests.App
{
    /// <summary>
    /// What the tray icons show, full-app and service-tray alike (Views.TrayIconFormatting, internal to the program, so
    /// reached by reflection): the value drawn into a sensor icon and the icon's id that Windows keeps its place by.
    /// </summary>
    public class TrayIconFormattingTests
    {
        /// <summary>
        /// Passing true makes GetType throw for a missing type as soon as the class is first used,
        /// so every test fails instead of hitting a null later.
        /// </summary>
        private static readonly Type Formatting = typeof(CommandLineArguments).Assembly.GetType("FanControl.Views.TrayIconFormatting", true);

        /// <summary>
        /// Invoke gets null as its target because the methods are static, and the cast to T must
        /// match the method's return type.
        /// </summary>
        private static T Call<T>(string method, params object[] args)
            => (T)Formatting.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);

        [Theory]
        [InlineData("72 °C - CPU Package - Intel Core", "72")]
        [InlineData("45.5 % - GPU Fan - NVIDIA", "45")]
        [InlineData("100 %", "100")]
        [InlineData(".5 V", "-")]
        [InlineData("", "--")]
        [InlineData(null, "--")]
        public void TheFullAppIcon_ShowsTheLeadingValueOfTheSensorsDisplayName(string displayName, string expected)
        {
            // Only the leading whole number counts: "45.5 %" gives "45", a name starting with a
            // dot gives "-", and an empty or null name gives "--".
            Assert.Equal(expected, Call<string>("GetIconTextFromDisplayName", displayName));
        }

        [Theory]
        [InlineData(45.9f, "45")]
        [InlineData(-3.7f, "-3")]
        [InlineData(100f, "100")]
        [InlineData(null, "-")]
        public void TheServiceTrayIcon_ShowsTheReadValueTruncated(float? value, string expected)
        {
            // The float is cut toward zero, so -3.7 gives "-3" and not "-4", and a missing reading
            // gives a single "-".
            Assert.Equal(expected, Call<string>("GetIconValueText", value));
        }

        [Fact]
        public void AnIconsId_DependsOnlyOnItsSensor()
        {
            // The null is wrapped in an object array, because a bare null would be taken as the
            // whole params array and not as one argument.
            var main = Call<Guid>("CreateStableId", new object[] { null });
            var cpu = Call<Guid>("CreateStableId", "/intelcpu/0/temperature/0");

            // Null and the empty string give the same id, and an identifier gives the same Guid on
            // every call, so the id does not depend on the call order.
            Assert.Equal(main, Call<Guid>("CreateStableId", ""));
            Assert.Equal(cpu, Call<Guid>("CreateStableId", "/intelcpu/0/temperature/0"));
            Assert.NotEqual(main, cpu);
            Assert.NotEqual(cpu, Call<Guid>("CreateStableId", "/lpc/nct6798d/fan/0"));
        }
    }
}
