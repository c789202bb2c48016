/*
 * Outcome of an operation: success flag, optional exception and optional typed content.
 */
using System;

namespace FanControl.Models;

public interface IResult<out T> : IResult
    where T : class
{
    T? Content { get; }
}

public interface IResult
{
    Exception? Exception { get; }
    bool IsSuccess { get; }
}
