using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using FanControl.Models;
using FanControl.ViewModels;
using FanControl.Views;

using MaterialDesignThemes.Wpf;

using Microsoft.Win32;

namespace FanControl.Domain;

/// <summary>
/// Shows dialogs in the main window's root DialogHost (Identifier <see cref="RootDialogIdentifier"/>). One dialog is
/// open at a time: a dialog asked for while another is open is shown once that one has closed.
/// </summary>
public sealed class DialogService : IDialogService
{
    public const string RootDialogIdentifier = "RootDialog";

    private readonly IApplicationContext _context;
    private readonly IMainWindowService _mainWindowService;
    private readonly Application _application;
    private Task _openDialog = Task.CompletedTask;

    public DialogService(IApplicationContext context, IMainWindowService mainWindowService, Application application)
    {
        _context = context;
        _mainWindowService = mainWindowService;
        _application = application;
    }

    public Task<object> ShowDialog<TView>(object viewModel) where TView : UserControl, new()
    {
        return ShowDialog<TView>(viewModel, CancellationToken.None);
    }

    public Task<object> ShowDialog<TView>(object viewModel, CancellationToken cancellationToken) where TView : UserControl, new()
    {
        return ShowDialog(() => new TView { DataContext = viewModel }, cancellationToken);
    }

    public Task<object> ShowDialog(UserControl view)
    {
        return ShowDialog(() => view, CancellationToken.None);
    }

    public void CloseDialog()
    {
        _context.Invoke(() => DialogHost.Close(RootDialogIdentifier));
    }

    public async Task<IResult> ProgressDialog(DialogTaskDelegate task)
    {
        return await ProgressDialog<bool>(async (progress, token) =>
        {
            await task(progress, token);
            return true;
        });
    }

    public async Task<IResult<T>> ProgressDialog<T>(DialogTaskDelegate<T> task)
    {
        var viewModel = _context.Invoke(() => new ProgressViewModel(_context));
        using var closeDialog = new CancellationTokenSource();
        using var cancellation = new CancellationTokenSource();
        // The task runs at once while the dialog shows its progress; the dialog is closed (or, when still waiting
        // behind another dialog, not shown) once the task is done. A dialog closed in any other way cancels the task.
        var dialog = ShowDialog<ProgressDialog>(viewModel, closeDialog.Token);
        _ = dialog.ContinueWith(_ =>
        {
            if (!closeDialog.IsCancellationRequested)
            {
                cancellation.Cancel();
            }
        }, TaskScheduler.Default);
        try
        {
            var content = await task(viewModel, cancellation.Token);
            return Result.Success(content);
        }
        catch (Exception exception)
        {
            return Result.Fail<T>(exception);
        }
        finally
        {
            closeDialog.Cancel();
        }
    }

    public string OpenFileDialog(string title = null, string fileTypeFilter = null, string fileExtension = null, string location = null, bool invokeOpenExplorerCommand = false)
    {
        var dialog = new OpenFileDialog
        {
            Filter = fileTypeFilter,
            DefaultExt = fileExtension,
            InitialDirectory = location,
            CheckFileExists = true
        };
        if (title != null)
        {
            dialog.Title = title;
        }

        return _context.Invoke(() => dialog.ShowDialog() == true ? dialog.FileName : null);
    }

    public string SaveFileDialog(string title, string fileTypeFilter, string fileExtension, string location)
    {
        var dialog = new SaveFileDialog
        {
            Title = title,
            Filter = fileTypeFilter,
            DefaultExt = fileExtension,
            InitialDirectory = location,
            AddExtension = true
        };

        return _context.Invoke(() => dialog.ShowDialog() == true ? dialog.FileName : null);
    }

    private Task<object> ShowDialog(Func<UserControl> createView, CancellationToken cancellationToken)
    {
        return _context.Invoke(() =>
        {
            var previous = _openDialog;
            var shown = ShowAfter(previous, createView, cancellationToken);
            _openDialog = shown;
            return shown;
        });
    }

    private async Task<object> ShowAfter(Task previous, Func<UserControl> createView, CancellationToken cancellationToken)
    {
        try
        {
            await previous;
        }
        catch
        {
            // A failed dialog does not keep the next one from showing.
        }

        cancellationToken.ThrowIfCancellationRequested();
        // The dialog host is in the main window: it is shown, and a new one is awaited until it has loaded.
        if (!_mainWindowService.MainWindowIsVisible)
        {
            _mainWindowService.ShowMainWindow();
        }
        await WhenLoaded(_application.MainWindow);
        var view = createView();
        using (cancellationToken.Register(() => _context.BeginInvoke(() => DialogHost.Close(RootDialogIdentifier))))
        {
            return await DialogHost.Show(view, RootDialogIdentifier);
        }
    }

    private static Task WhenLoaded(Window window)
    {
        if (window == null || window.IsLoaded)
        {
            return Task.CompletedTask;
        }

        var loaded = new TaskCompletionSource<bool>();
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            window.Loaded -= OnLoaded;
            loaded.TrySetResult(true);
        }
        window.Loaded += OnLoaded;
        return loaded.Task;
    }
}
