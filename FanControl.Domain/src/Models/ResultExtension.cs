/*
 * Flattens a result that wraps another result into one level.
 */
using System;

namespace FanControl.Models
{
    public static class ResultExtension
    {
        public static IResult Unwrap(this IResult<IResult> result)
        {
            if (!result.IsSuccess)
            {
                // An outer failure is returned as it is. Otherwise the inner result, with its own
                // success and exception, becomes the answer.
                return result;
            }

            return result.Content;
        }

        public static IResult<T> Unwrap<T>(this IResult<IResult<T>> result)
        {
            if (!result.IsSuccess)
            {
                // Failures are rebuilt as Fail<T>, because the outer value is not an IResult<T>.
                // The exception is kept.
                return Result.Fail<T>(result.Exception);
            }

            return result.Content;
        }
    }
}
