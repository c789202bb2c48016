/*
 * Lets a long-running dialog task update its progress title and text, and receive a cancellation
 * token through the two delegate shapes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.Domain;

public interface IProgress
{
    string Title { get; set; }
    string Text { get; set; }
}

public delegate Task DialogTaskDelegate(IProgress progressDialog, CancellationToken cancellationToken);
public delegate Task<TRes> DialogTaskDelegate<TRes>(IProgress progressDialog, CancellationToken cancellationToken);
