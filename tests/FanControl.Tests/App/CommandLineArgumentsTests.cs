/*
 * Checks how CommandLineArguments reads a string array into request flags and a config path, and
 * how BuildCommandLineArguments writes those requests back as one string; each test builds the
 * object from an array, then reads its properties or the rebuilt string.
 */
using Xunit;

namespace FanControl.Tests.App
{
    public class CommandLineArgumentsTests
    {
        [Fact]
        public void NoArguments_AskForNothing()
        {
            // An empty array sets no flag and no path, and the rebuilt line is the empty string,
            // not null.
            var arguments = new CommandLineArguments(new string[0]);

            Assert.False(arguments.Minimized);
            Assert.False(arguments.ShowMainWindow);
            Assert.False(arguments.Exit);
            Assert.False(arguments.Refresh);
            Assert.False(arguments.ForceClient);
            Assert.Null(arguments.ConfigToLoad);
            Assert.Equal(string.Empty, arguments.BuildCommandLineArguments());
        }

        [Fact]
        public void Flags_AreReadWithAnyPrefixAndCase()
        {
            // Each flag has a different prefix (two dashes, one dash, slash) and a different case,
            // so all five being true shows that both are ignored.
            var arguments = new CommandLineArguments(new[] { "--minimized", "-SHOW", "/exit", "--Refresh", "-client" });

            Assert.True(arguments.Minimized);
            Assert.True(arguments.ShowMainWindow);
            Assert.True(arguments.Exit);
            Assert.True(arguments.Refresh);
            Assert.True(arguments.ForceClient);
        }

        [Theory]
        [InlineData(@"--config|C:\configs\quiet.json")]
        [InlineData(@"--config=C:\configs\quiet.json")]
        [InlineData(@"C:\configs\quiet.json")]
        public void ConfigToLoad_IsTheValueAfterConfig_OrABareJsonPath(string commandLine)
        {
            // The arguments are given '|'-separated.
            Assert.Equal(@"C:\configs\quiet.json", new CommandLineArguments(commandLine.Split('|')).ConfigToLoad);
        }

        [Fact]
        public void UnknownArguments_AreIgnored()
        {
            // A bare argument that is not a .json path, unlike the third case above, is not taken
            // as a config, and an unknown flag adds nothing to the rebuilt line.
            var arguments = new CommandLineArguments(new[] { "--verbose", "readme.txt" });

            Assert.Null(arguments.ConfigToLoad);
            Assert.Equal(string.Empty, arguments.BuildCommandLineArguments());
        }

        [Fact]
        public void BuildCommandLineArguments_GivesTheSameRequestsBack()
        {
            // The rebuilt line lowercases each flag, writes it with two dashes whatever prefix it
            // was given, and puts the path in double quotes, here needed for its space.
            var arguments = new CommandLineArguments(new[] { "/Minimized", "-refresh", "--config", @"C:\my configs\quiet.json" });

            Assert.Equal(@"--minimized --refresh --config ""C:\my configs\quiet.json""", arguments.BuildCommandLineArguments());
        }
    }
}
