namespace FanControl.Domain.Interfaces
{
    /// <summary>
    /// Invariant because UpdateConfig takes TConfig as input.
    /// </summary>
    public interface IConfigurable<TConfig> : IConfigured<TConfig>
    {
        /// <summary>
        /// Update the inner config value.
        /// </summary>
        /// <param name="value">The new value to store.</param>
        void UpdateConfig(TConfig value);
    }
}
