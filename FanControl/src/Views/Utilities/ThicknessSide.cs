/*
 * Identifies one of the four sides of a thickness value.
 */
namespace FanControl.Views.Utilities
{
    public enum ThicknessSide
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
