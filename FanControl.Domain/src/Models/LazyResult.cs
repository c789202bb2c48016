/*
 * Builds results whose success check and content are each computed once, on first read, through
 * Lazy<T>. Bind chains these so that every result in the chain shares one validation.
 */
using System;

namespace FanControl.Models
{
    public class LazyResult : IResult
    {
        protected LazyResult()
        { }

        public static LazyResult<T> From<T>(T content, Func<IResult> validationDelegate) where T : class
        {
            // The content is already known, so only the validation is deferred.
            return new LazyResult<T>(validationDelegate, () => content);
        }

        public virtual bool IsSuccess { get; }
        public virtual Exception Exception { get; }
    }

    public class LazyResult<T> : LazyResult, IResult<T>
    {
        private readonly Lazy<IResult> _validationDelegate;
        private readonly Lazy<T> _lazyContent;

        public LazyResult(Func<IResult> validationDelegate, Func<T> content)
        {
            _validationDelegate = new Lazy<IResult>(validationDelegate);
            _lazyContent = new Lazy<T>(content);
        }

        /// <summary>
        /// The first read of IsSuccess or Exception runs the validation. Both properties then share
        /// its single result.
        /// </summary>
        public override bool IsSuccess => _validationDelegate.Value.IsSuccess;
        public override Exception Exception => _validationDelegate.Value.Exception;
        public T Content => _lazyContent.Value;

        public IResult<U> Bind<U>(Func<T, U> _func)
        {
            // The mapped result reuses this validation's Lazy, so validation runs at most once
            // across the chain. The mapping runs on the first read of Content, even when
            // validation has failed.
            return new LazyResult<U>(() => _validationDelegate.Value, () => _func(Content));
        }
    }
}
