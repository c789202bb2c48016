/*
 * Holds exactly one of two values, left or right, chosen by which constructor ran, and dispatches
 * to the matching callback in Match.
 */
using System;

namespace FanControl.Domain.Utilities
{
    public class Either<A, B>
    {
        private readonly A? _left;
        /// <summary>
        /// Decides which field Match reads. The other field stays at its default, which is why
        /// Match uses the null-forgiving operator.
        /// </summary>
        private readonly bool _isLeft;
        private readonly B? _right;

        public Either(A left)
        {
            _left = left;
            _isLeft = true;
        }

        public Either(B right)
        {
            _right = right;
            _isLeft = false;
        }

        public bool IsLeft => _isLeft;

        public bool IsRight => !_isLeft;

        public T Match<T>(Func<A, T> onLeft, Func<B, T> onRight)
        {
            if (_isLeft)
            {
                return onLeft(_left!);
            }
            else
            {
                return onRight(_right!);
            }
        }

        public void Match(Action<A> onLeft, Action<B> onRight)
        {
            if (_isLeft)
            {
                onLeft(_left!);
            }
            else
            {
                onRight(_right!);
            }
        }
    }
}
