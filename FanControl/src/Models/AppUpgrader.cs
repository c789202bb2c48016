/*
 * Builds result objects whose success is decided later: LazyResult<T> holds its content from the
 * start, but runs its validation delegate only when IsSuccess or Exception is first read. The
 * extensions let callers test success and take the content in one call, and flatten a result that
 * wraps another result.
 */
using System;

namespace FanControl.Models
{
    public static class IResultExtensions
    {
        public static bool IsSuccess<T>(this IResult<T> result, out T content) where T : class
        {
            // Content is set even when the result failed.
            content = result.Content;
            return result.IsSuccess;
        }
    }

    public class LazyResult : IResult
    {
        protected LazyResult()
        {
        }

        public static LazyResult<T> From<T>(T content, Func<IResult> validationDelegate) where T : class
        {
            return new LazyResult<T>(validationDelegate, content);
        }

        public virtual bool IsSuccess { get; }

        public virtual Exception Exception { get; }
    }

    public class LazyResult<T> : LazyResult, IResult<T> where T : class
    {
        private Lazy<IResult> _validationDelegate;

        public LazyResult(Func<IResult> validationDelegate, T content)
        {
            _validationDelegate = new Lazy<IResult>(validationDelegate);
            Content = content;
        }

        /// <summary>
        /// The Lazy wrapper caches the delegate's result, so the delegate runs at most once and
        /// Exception reuses the same result.
        /// </summary>
        public override bool IsSuccess => _validationDelegate.Value.IsSuccess;

        public override Exception Exception => _validationDelegate.Value.Exception;

        public T Content { get; }
    }

    public static class ResultExtension
    {
        public static IResult Unwrap(this IResult<IResult> result)
        {
            // On failure the outer result itself is returned, keeping its own Exception.
            if (!result.IsSuccess)
                return result;

            return result.Content;
        }
    }
}
