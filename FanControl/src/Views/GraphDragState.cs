using System;
using System.Linq;
using System.Windows;

namespace FanControl.Views
{
    /// <summary>
    /// Tracks one curve-point drag. Holding shift locks movement to one axis, and fine mode scales
    /// movement down.
    /// </summary>
    public class GraphDragState
    {
        // Mouse must travel this many pixels in either direction before the
        // drag axis locks. Keeps a held shift from grabbing an axis right away.
        private const double AxisThreshold = 4.0;

        // Fine movement: fine drags move the point a quarter as far per pixel
        // of mouse travel, for precise control over a curve.
        private const double FineScale = 0.25;

        // Directions a shift drag can lock onto.
        private enum Axis
        {
            None,
            Horizontal, // x only
            Vertical    // y only
        }

        private Point _lastMouse;
        private Point _axisStartMouse;
        private Point _axisStartPoint;
        private bool _shift;
        private bool _fine;
        private Axis _axis;

        public GraphDragState(Point mouse, Point point, bool shift, bool fine)
        {
            // Both anchors start at the grab position, so axis travel is measured from where the
            // drag began.
            _lastMouse = _axisStartMouse = mouse;
            Position = _axisStartPoint = point;
            _shift = shift;
            _fine = fine;
        }

        /// <summary>Current position of the dragged point.</summary>
        public Point Position { get; private set; }

        /// <summary>Applies one mouse move and returns the new point position.</summary>
        public Point Move(Point mouse, bool shift, bool fine)
        {
            if (shift != _shift || fine != _fine)
            {
                // The modifier state changed mid-drag. Re-anchor so the point doesn't
                // jump; re-arm axis detection when shift entered or left.
                _axisStartMouse = _lastMouse;
                _axisStartPoint = Position;
                if (shift != _shift)
                {
                    _axis = Axis.None;
                }
                _shift = shift;
                _fine = fine;
            }

            double scale = fine ? FineScale : 1.0;

            // While shift is held and no axis has locked yet, the point stays still until the
            // mouse travels 4 pixels.
            if (shift && _axis == Axis.None)
            {
                var travel = mouse - _axisStartMouse;
                // Example: travel (3, -4) reaches the threshold, and |Y| > |X| locks the vertical
                // axis.
                if (Math.Max(Math.Abs(travel.X), Math.Abs(travel.Y)) >= AxisThreshold)
                {
                    // Lock onto whichever direction dominates; x wins a tie.
                    _axis = Math.Abs(travel.X) >= Math.Abs(travel.Y) ? Axis.Horizontal : Axis.Vertical;
                    Position = _axis == Axis.Horizontal
                        // Horizontal lock: only x moves, measured from the axis start
                        // so the point doesn't jump when the lock engages.
                        ? new Point(_axisStartPoint.X + travel.X * scale, _axisStartPoint.Y)
                        // Vertical lock: only y moves.
                        : new Point(_axisStartPoint.X, _axisStartPoint.Y + travel.Y * scale);
                }
            }
            else
            {
                // Incremental from the last mouse event rather than from the original
                // mouse-to-point offset, so the point moves 1:1 with the cursor (or
                // a quarter as far in fine mode) regardless of where it was grabbed.
                var delta = mouse - _lastMouse;
                // In fine mode an 8 pixel move shifts the point 2 units. Once an axis is locked,
                // the other coordinate gets zero delta.
                Position = new Point(
                    Position.X + (_axis == Axis.Vertical && shift ? 0 : delta.X * scale),
                    Position.Y + (_axis == Axis.Horizontal && shift ? 0 : delta.Y * scale));
            }

            // This updates even while waiting for a lock, so later incremental moves never replay
            // earlier travel.
            _lastMouse = mouse;
            return Position;
        }

        /// <summary>Moves the point to an absolute position.</summary>
        public void SetPosition(Point position)
        {
            // This changes neither the anchors nor the last mouse position.
            Position = position;
        }
    }
}
