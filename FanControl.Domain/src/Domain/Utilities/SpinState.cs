/*
 * Holds a spinning flag and a counter that sets the flag after a given number of waiting calls.
 */
namespace FanControl.Domain.Utilities
{
    public class SpinState
    {
        private int _timer;
        public bool IsSpinning { get; private set; }
        public void SetState(bool isSpinning)
        {
            IsSpinning = isSpinning;
            _timer = 0;
        }

        public bool WaitSetIsSpinning(int _cycles)
        {

            // With 3 cycles, three calls return true, then the fourth sets spinning, zeroes the
            // timer and returns false.
            if (_timer == _cycles)
            {
                SetState(true);
                return false;
            }
            _timer++;
            return true;
        }
    }

}
