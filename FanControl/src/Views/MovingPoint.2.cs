/*
 * Handles dragging one point of a curve. Construction captures the mouse on the ellipse, and
 * Dispose releases it. Each Move sends the ClampPoint result to the callback and writes it into
 * the curve and fill polylines at the same index.
 */
using System;
using System.Windows;
using System.Windows.Shapes;

namespace FanControl.Views
{
	public partial class MovingPoint : IDisposable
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

			_ellipse.CaptureMouse();
		}

		/// <summary>
		/// Set by the first Move and never cleared, so it tells whether any drag happened.
		/// </summary>
		public bool Moved { get; private set; } = false;

		public void Move(Point point)
		{
			Moved = true;
			var clampedPoint = ClampPoint(point);

			_moveElement(clampedPoint, _ellipse);

			_curveLine.Points[_pointLineIndex] = clampedPoint;
			_fillLine.Points[_pointLineIndex] = clampedPoint;

			// Index 1 also levels point 0 and the fill's last point to its Y, keeping the leading
			// segment flat.
			if (_pointLineIndex == 1)
			{
				_curveLine.Points[0] = new Point(_curveLine.Points[0].X, clampedPoint.Y);
				_fillLine.Points[0] = new Point(_fillLine.Points[0].X, clampedPoint.Y);

				var fillEndIndex = _fillLine.Points.Count - 1;
				_fillLine.Points[fillEndIndex] = new Point(_fillLine.Points[fillEndIndex].X, clampedPoint.Y);
			}
			else if (_pointLineIndex == _curveLine.Points.Count - 2)
			{
				// The last editable point levels the curve's final point and the fill point four
				// from its end.
				var curveEndIndex = _curveLine.Points.Count - 1;
				_curveLine.Points[curveEndIndex] = new Point(_curveLine.Points[curveEndIndex].X, clampedPoint.Y);

				var fillCurveEndIndex = _fillLine.Points.Count - 4;
				_fillLine.Points[fillCurveEndIndex] = new Point(_fillLine.Points[fillCurveEndIndex].X, clampedPoint.Y);
			}
		}

		public void Dispose()
		{
			_ellipse.ReleaseMouseCapture();
		}
	}
}
