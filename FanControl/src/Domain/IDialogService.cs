using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

using FanControl.Models;

namespace FanControl.Domain;

/// <summary>
/// Shows the program's dialogs over the main window (one at a time) and the file pickers. Each task completes when
/// its dialog closes.
/// </summary>
public interface IDialogService
{
    /// <summary>Shows a new <typeparamref name="TView"/> with <paramref name="viewModel"/> as its DataContext.</summary>
    Task<object> ShowDialog<TView>(object viewModel) where TView : UserControl, new();

    /// <summary>As <see cref="ShowDialog{TView}(object)"/>; the dialog is closed when <paramref name="cancellationToken"/> is cancelled.</summary>
    Task<object> ShowDialog<TView>(object viewModel, CancellationToken cancellationToken) where TView : UserControl, new();

    /// <summary>Shows a view that already has its DataContext.</summary>
    Task<object> ShowDialog(UserControl view);

    void CloseDialog();

    /// <summary>Runs <paramref name="task"/> while a progress dialog shows its title and text; Cancel cancels its token.</summary>
    Task<IResult> ProgressDialog(DialogTaskDelegate task);

    Task<IResult<T>> ProgressDialog<T>(DialogTaskDelegate<T> task);

    /// <returns>The chosen file, or null when the picker was cancelled.</returns>
    string OpenFileDialog(string title = null, string fileTypeFilter = null, string fileExtension = null, string location = null, bool invokeOpenExplorerCommand = false);

    /// <returns>The chosen file, or null when the picker was cancelled.</returns>
    string SaveFileDialog(string title, string fileTypeFilter, string fileExtension, string location);
}
