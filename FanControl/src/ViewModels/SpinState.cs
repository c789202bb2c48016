/*
 * Tracks a spinning flag plus a cycle counter that can delay switching the flag on.
 */
namespace FanControl.ViewModels;

public class SpinState
{
    private int _timer;

    public bool IsSpinning { get; private set; }

    public void SetState(bool isSpinning)
    {
        IsSpinning = isSpinning;
        _timer = 0;
    }
    
    /// <summary>
    /// Returns true while still waiting; with _cycles 3 and a fresh timer, three calls return true
    /// and the fourth sets spinning and returns false.
    /// </summary>
    public bool WaitSetIsSpinning(int _cycles)
    {
        if (_timer == _cycles)
        {
            this.SetState(true);
            return false;
        }
        _timer++;
        return true;
    }
}
