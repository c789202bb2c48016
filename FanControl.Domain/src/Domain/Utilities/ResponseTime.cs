namespace FanControl.Domain.Utilities
{
    /// <summary>
    /// Counts consecutive Trigger calls and fires once Value calls have been made since the last
    /// Reset; a Value of 0 or 1 fires on the first call. A one-shot instance starts counting again
    /// after it fires, the other keeps firing on every call until Reset.
    /// </summary>
    public class ResponseTime
    {
        private readonly bool _triggerOnce;
        private int _count;

        public ResponseTime(bool triggerOnce = true)
        {
            _triggerOnce = triggerOnce;
        }

        public int Value { get; set; }

        public bool Trigger()
        {
            if (_count < Value)
                _count++;

            if (_count < Value)
                return false;

            if (_triggerOnce)
                _count = 0;

            return true;
        }

        public void Reset()
        {
            _count = 0;
        }
    }
}
