namespace FanControl.Domain;

/// <summary>
/// The running program as the view models and services see it: its UI thread, its end, and the shell actions
/// (open a file or a link, copy text).
/// </summary>
public interface IApplicationContext : IDispatcher
{
    /// <summary>True once Exit was called: windows that close then don't ask to hide in the tray.</summary>
    bool IsExiting { get; }

    void Exit();

    void Exit(int exitCode);

    void OpenFile(string path);

    void OpenURL(string url);

    void SetClipboard(string text);
}
