using System;
using System.Windows;
using System.Windows.Shapes;

namespace FanControl.Views
{
    /* Represents the currently moving curve point.
     * Will take care of releasing mouse capture on dispose */
    public class MovingPoint : IDisposable
    {
        private readonly Ellipse _ellipse;
        private readonly Action<Point, Ellipse> _moveElement;
        private readonly int _pointLineIndex;
        private readonly Polyline _curveLine;
        private readonly Polyline _fillLine;

        public MovingPoint(Ellipse ellipse, Action<Point, Ellipse> moveElement, int pointLineIndex, Polyline curveLine, Polyline fillLine)
        {
            _ellipse = ellipse;
            _moveElement = moveElement;
            _pointLineIndex = pointLineIndex;
            _curveLine = curveLine;
            _fillLine = fillLine;
            // Capture keeps mouse moves arriving when the cursor leaves the ellipse. Dispose
            // releases it.
            _ellipse.CaptureMouse();
        }

        /* Has the point actually been moved or just clicked on */
        public bool Moved { get; private set; }

        public void Move(Point point)
        {
            // This is set even if the position is unchanged, so any call counts as a drag rather
            // than a click.
            Moved = true;
            _moveElement(point, _ellipse);
            // Curve points share the same index in both polylines. Index 0 holds an extra point
            // before the first curve point.
            _curveLine.Points[_pointLineIndex] = point;
            _fillLine.Points[_pointLineIndex] = point;

            // If this is the first or last point, move the  other points on it's line too
            if (_pointLineIndex == 1)
            {
                // This is the first point, move the first point on the line as well
                _curveLine.Points[0] = new Point(_curveLine.Points[0].X, point.Y);
                // The fill line's last entry also follows the first curve point's height.
                _fillLine.Points[0] = new Point(_fillLine.Points[0].X, point.Y);
                int lastPointIndex = _fillLine.Points.Count - 1;
                _fillLine.Points[lastPointIndex] = new Point(_fillLine.Points[lastPointIndex].X, point.Y);
            }
            else if (_pointLineIndex == _curveLine.Points.Count - 2)
            {
                // This is the last point, move the last point on the line as well
                _curveLine.Points[_curveLine.Points.Count - 1] = new Point(_curveLine.Points[_curveLine.Points.Count - 1].X, point.Y);
                // On the fill line, the extension after the last curve point sits at Count-4,
                // followed by three further points.
                _fillLine.Points[_fillLine.Points.Count - 4] = new Point(_fillLine.Points[_fillLine.Points.Count - 4].X, point.Y);
            }
        }

        public void Dispose()
        {
            _ellipse.ReleaseMouseCapture();
        }
    }
}
