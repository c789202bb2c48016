/*
 * Defines the concrete success and failure values, and Result<T> adds content to them. Do runs a
 * call and turns any thrown Exception into a failed result. Exception stays null on success and
 * may also be null on failure.
 */
using System;

namespace FanControl.Models
{
    public class Result : IResult
    {
        public bool IsSuccess { get; protected set; }
        public Exception Exception { get; protected set; }

        protected Result()
        { }

        public static IResult Do(Action action)
        {
            try
            {
                action();
                return Success();
            }
            catch (Exception e)
            {
                // Every Exception type is caught, and the action's partial effects are left as
                // they are.
                return Fail(e);
            }
        }

        public static IResult<T> Do<T>(Func<T> action)
        {
            try
            {
                return Success(action());
            }
            catch (Exception e)
            {
                return Fail<T>(e);
            }
        }

        public static Result Success()
        {
            return new Result
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// Called with no argument, this gives a failure whose Exception is null, so readers must
        /// handle null.
        /// </summary>
        public static Result Fail(Exception exception = null)
        {
            return new Result
            {
                IsSuccess = false,
                Exception = exception
            };
        }

        public static Result<T> Success<T>(T content)
        {
            return new Result<T>(true, content);
        }

        /// <summary>
        /// Reads the same as Fail&lt;T&gt;(): failed, no exception, default content.
        /// </summary>
        public static Result<T> Default<T>()
        {
            return new Result<T>(false, default);
        }

        public static Result<T> Fail<T>(Exception exception = null)
        {
            return new Result<T>(false, default)
            {
                Exception = exception
            };
        }

        /// <summary>
        /// Keeps content on a failure. ThenFail relies on this to return partial data alongside an
        /// error.
        /// </summary>
        public static Result<T> Fail<T>(T content, Exception exception = null)
        {
            return new Result<T>(false, content)
            {
                Exception = exception
            };
        }
    }

    public class Result<T> : Result, IResult<T>
    {
        public Result(bool isSuccess, T content)
        {
            IsSuccess = isSuccess;
            Content = content;
        }

        public T Content { get; }
    }
}
