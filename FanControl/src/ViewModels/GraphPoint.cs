/*
 * Mutable pair of double coordinates for one point on a graph.
 */
namespace FanControl.ViewModels
{
    public struct GraphPoint
    {
        public double X;
        public double Y;
    }
}
