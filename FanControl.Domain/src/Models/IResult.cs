/*
 * The outcome of an operation, with a success flag and an exception, plus a typed variant carrying
 * content.
 */
using System;

namespace FanControl.Models
{
    public interface IResult
    {
        Exception Exception { get; }
        bool IsSuccess { get; }
    }

    public interface IResult<out T> : IResult
    {
        T Content { get; }
    }
}
