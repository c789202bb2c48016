namespace FanControl.Models
{
    /// <summary>
    /// Provides functionality to update the values of a data object.
    /// </summary>
    public interface IUpdate
    {
        /// <summary>
        /// Updates the inner state of the data object.
        /// </summary>
        void Update();
    }
}
