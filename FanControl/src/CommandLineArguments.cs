using System;
using System.Collections.Generic;
using System.Linq;

namespace FanControl;

/// <summary>
/// The program's command line. Flags: --minimized (start in the tray), --show (open the main window), --exit (end the
/// running instance), --refresh (refresh the running instance's sensors), --client (stay in the service tray even when
/// no service answers), --config FILE (load FILE; a bare .json path counts too). A flag may start with "-", "--" or "/"
/// and is read without regard to case.
/// </summary>
public sealed class CommandLineArguments
{
    public const string MinimizedFlag = "--minimized";
    public const string ShowMainWindowFlag = "--show";
    public const string ExitFlag = "--exit";
    public const string RefreshFlag = "--refresh";
    public const string ForceClientFlag = "--client";
    public const string ConfigFlag = "--config";

    public CommandLineArguments(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            var separator = arg.IndexOf('=');
            var name = Normalize(separator > 0 ? arg.Substring(0, separator) : arg);
            switch (name)
            {
                case "minimized":
                    Minimized = true;
                    break;
                case "show":
                    ShowMainWindow = true;
                    break;
                case "exit":
                    Exit = true;
                    break;
                case "refresh":
                    Refresh = true;
                    break;
                case "client":
                    ForceClient = true;
                    break;
                case "config":
                    if (separator > 0)
                        ConfigToLoad = arg.Substring(separator + 1);
                    else if (i + 1 < args.Length)
                        ConfigToLoad = args[++i];
                    break;
                default:
                    if (arg.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                        ConfigToLoad = arg;
                    break;
            }
        }
    }

    public bool Minimized { get; }

    public bool ShowMainWindow { get; }

    public bool Exit { get; }

    public bool Refresh { get; }

    public bool ForceClient { get; }

    /// <summary>The configuration file to load, or null.</summary>
    public string? ConfigToLoad { get; }

    /// <summary>The same arguments as one command line, e.g. to start the program again elevated.</summary>
    public string BuildCommandLineArguments()
    {
        var parts = new List<string>();
        if (Minimized) parts.Add(MinimizedFlag);
        if (ShowMainWindow) parts.Add(ShowMainWindowFlag);
        if (Exit) parts.Add(ExitFlag);
        if (Refresh) parts.Add(RefreshFlag);
        if (ForceClient) parts.Add(ForceClientFlag);
        if (!string.IsNullOrEmpty(ConfigToLoad))
        {
            parts.Add(ConfigFlag);
            parts.Add("\"" + ConfigToLoad + "\"");
        }

        return string.Join(" ", parts);
    }

    private static string Normalize(string arg)
    {
        return arg.TrimStart('-', '/').ToLowerInvariant();
    }
}
