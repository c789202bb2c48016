/*
 * Chains IResult values: a failure carries its exception forward unchanged, and a success runs the
 * next mapper or step. IsSuccess on an InitializationResult adds the rule that no provider may
 * have failed.
 */
using System;
using FanControl.Domain;

namespace FanControl.Models
{
    public static class IResultExtensions
    {
        public static IResult<U> Map<T, U>(this IResult<T> result, Func<T, U> mapper)
        {
            if (!result.IsSuccess)
            {
                return Result.Fail<U>(result.Exception);
            }

            // Exceptions thrown by mapper are not caught and reach the caller.
            return Result.Success(mapper(result.Content));
        }

        public static bool IsSuccess<T>(this IResult<T> result, out T content) where T : class
        {
            content = result.Content;
            return result.IsSuccess;
        }

        public static IResult<T> Then<T>(this IResult result, Func<IResult<T>> func)
        {
            if (result.IsSuccess)
            {
                return func();
            }

            return Result.Fail<T>(result.Exception);
        }

        public static bool IsSuccess(this IResult<InitializationResult> result)
        {
            if (!result.IsSuccess)
            {
                return false;
            }

            // An outer success with one failed provider still gives false here.
            return result.Content.FailedProviders.Count == 0;
        }

        public static IResult<T> ThenFail<T>(this IResult<T> result, string exceptionMessage)
        {
            // Always gives a failed result that keeps the content and wraps the old exception as
            // inner. A success turned into a failure has a null inner exception.
            return Result.Fail(result.Content, new Exception(exceptionMessage, result.Exception));
        }
    }
}
