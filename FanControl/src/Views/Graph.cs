/*
 * Draws an editable curve of Points on a canvas, mapping MinX..MaxX and MinY..MaxY onto the
 * control's pixel area, with optional grid, axis labels and a coordinate readout near the mouse.
 * RefreshAll throws away and rebuilds every child whenever a dependency property, the Points
 * collection or the size changes, so references to child shapes go stale after any such change. In
 * edit mode, a click on empty space inserts a point and starts dragging it, a click on a point
 * drags it, and a middle click with the right button held removes it. A drag lives in
 * _movingPoint, _dragState, _dragIndex and _dragPoint, and reaches Points only in FinishDrag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FanControl.Views;

public partial class Graph : Canvas
{
    /// <summary>
    /// Replacing the collection moves the CollectionChanged subscription from the old instance to
    /// the new one before redrawing.
    /// </summary>
    public static readonly DependencyProperty PointsProperty =
        DependencyProperty.Register(nameof(Points), typeof(ObservableCollection<Point>), typeof(Graph),
            new FrameworkPropertyMetadata(new ObservableCollection<Point>(), PointsChangedCallback));

    public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(nameof(MinX), typeof(double),
        typeof(Graph), new FrameworkPropertyMetadata(0.0, PropertyChangedCallback));

    public static readonly DependencyProperty MinYProperty = DependencyProperty.Register(nameof(MinY), typeof(double),
        typeof(Graph), new FrameworkPropertyMetadata(0.0, PropertyChangedCallback));

    public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(nameof(MaxX), typeof(double),
        typeof(Graph), new FrameworkPropertyMetadata(100.0, MaxXChanged));

    public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register(nameof(MaxY), typeof(double),
        typeof(Graph), new FrameworkPropertyMetadata(100.0, PropertyChangedCallback));

    public static readonly DependencyProperty YUnitProperty =
        DependencyProperty.Register(nameof(YUnit), typeof(string), typeof(Graph),
            new FrameworkPropertyMetadata("%", PropertyChangedCallback));

    public static readonly DependencyProperty XUnitProperty =
        DependencyProperty.Register(nameof(XUnit), typeof(string), typeof(Graph),
            new FrameworkPropertyMetadata("°C", PropertyChangedCallback));

    /// <summary>
    /// Formats the Y value in the cursor readout; the X value uses PointDisplayValueFormatter,
    /// which starts as this same instance.
    /// </summary>
    private static readonly DefaultValueDisplayFormatter _defaultValueDisplayFormatter = new();

    public static readonly DependencyProperty PointDisplayValueFormatterProperty =
        DependencyProperty.Register(nameof(PointDisplayValueFormatter), typeof(IValueDisplayFormatter), typeof(Graph),
            new FrameworkPropertyMetadata(_defaultValueDisplayFormatter, PropertyChangedCallback));

    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color),
        typeof(SolidColorBrush), typeof(Graph),
        new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), PropertyChangedCallback));

    public static readonly DependencyProperty EditColorProperty =
        DependencyProperty.Register(nameof(EditColor), typeof(Brush), typeof(Graph),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White), PropertyChangedCallback));

    public static readonly DependencyProperty ShowAxisProperty = DependencyProperty.Register(nameof(ShowAxis),
        typeof(bool), typeof(Graph), new FrameworkPropertyMetadata(false, PropertyChangedCallback));

    public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register(nameof(CanEdit),
        typeof(bool), typeof(Graph), new FrameworkPropertyMetadata(false, PropertyChangedCallback));

    public static readonly DependencyProperty HighlightedPointProperty =
        DependencyProperty.Register(nameof(HighlightedPoint), typeof(Point?), typeof(Graph),
            new FrameworkPropertyMetadata(null, HighlightedPointChangedCallback));

    public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex),
        typeof(int), typeof(Graph), new FrameworkPropertyMetadata(0, PropertyChangedCallback));

    private const string FILL_NAME = "fill";
    private const string CURVE_NAME = "curve";
    private const double LINE_THICKNESS = 1.25;

    /// <summary>
    /// Non-null exactly while a drag is in progress; OnMouseMove, OnMouseUp and OnLostMouseCapture
    /// use it as the drag flag.
    /// </summary>
    private MovingPoint? _movingPoint;
    private GraphDragState? _dragState;
    private int _dragIndex;
    private Point _dragOriginalPoint;
    private Point _dragPoint;
    private readonly Ellipse _highlightedPoint;
    private readonly TextBlock _cursor;
    /// <summary>
    /// Set when a point is deleted with the middle button while the right button is held, so
    /// releasing the right button does not open the context menu.
    /// </summary>
    private bool _suppressNextContextMenu;

    private static void PointsChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var oldPoints = args.OldValue as ObservableCollection<Point>;
        var newPoints = args.NewValue as ObservableCollection<Point>;
        (dependencyObject as Graph).Register(oldPoints, newPoints);
        // Points must be re-subscribed before the redraw, so later edits to the new collection
        // also trigger RefreshAll.
        PropertyChangedCallback(dependencyObject, args);
    }

    private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        (dependencyObject as Graph).RefreshAll();
    }

    private static void MaxXChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        (dependencyObject as Graph).RefreshAll();
    }

    private static void HighlightedPointChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        (dependencyObject as Graph).RefreshHighlightedPointPosition();
    }

    public Graph()
    {
        // A transparent, non-null background makes empty canvas areas hit-testable, so clicks
        // between points still reach OnMouseDown.
        Background = new SolidColorBrush(Colors.Transparent);

        _cursor = new TextBlock { Visibility = Visibility.Hidden };
        // Created once and re-added by every RefreshAll; it ignores hit testing so it never takes
        // clicks meant for the point ellipses beneath it.
        _highlightedPoint = GetEllipse(3, EditColor, EditColor, default);
        _highlightedPoint.IsHitTestVisible = false;

        Loaded += (s, e) =>
        {
            // Removing then adding the same handler leaves exactly one subscription, even if
            // PointsChangedCallback already subscribed before loading.
            Register(Points, Points);
            RefreshAll();
        };

        Unloaded += (s, e) =>
        {
            // Ends any drag first, committing a moved point, before handlers and children are
            // dropped.
            FinishDrag();
            UnsubscribeAllChildren();
            Register(Points, null);
            Children.Clear();
        };

        SizeChanged += (s, e) => RefreshAll();
    }


    public ObservableCollection<Point> Points
    {
        get => (ObservableCollection<Point>)GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public double MinX
    {
        get => (double)GetValue(MinXProperty);
        set => SetValue(MinXProperty, value);
    }

    public double MinY
    {
        get => (double)GetValue(MinYProperty);
        set => SetValue(MinYProperty, value);
    }

    public double MaxX
    {
        get => (double)GetValue(MaxXProperty);
        set => SetValue(MaxXProperty, value);
    }

    public double MaxY
    {
        get => (double)GetValue(MaxYProperty);
        set => SetValue(MaxYProperty, value);
    }

    public string YUnit
    {
        get => (string)GetValue(YUnitProperty);
        set => SetValue(YUnitProperty, value);
    }

    public string XUnit
    {
        get => (string)GetValue(XUnitProperty);
        set => SetValue(XUnitProperty, value);
    }

    public IValueDisplayFormatter PointDisplayValueFormatter
    {
        get => (IValueDisplayFormatter)GetValue(PointDisplayValueFormatterProperty);
        set => SetValue(PointDisplayValueFormatterProperty, value);
    }

    public SolidColorBrush Color
    {
        get => (SolidColorBrush)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public Brush EditColor
    {
        get => (Brush)GetValue(EditColorProperty);
        set => SetValue(EditColorProperty, value);
    }

    public bool ShowAxis
    {
        get => (bool)GetValue(ShowAxisProperty);
        set => SetValue(ShowAxisProperty, value);
    }

    public bool CanEdit
    {
        get => (bool)GetValue(CanEditProperty);
        set => SetValue(CanEditProperty, value);
    }

    public Point? HighlightedPoint
    {
        get => (Point?)GetValue(HighlightedPointProperty);
        set => SetValue(HighlightedPointProperty, value);
    }
    
    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }
   
    #region Mouse Events
    
    protected override void OnMouseMove(MouseEventArgs e)
    {
        // The readout stays visible during a drag even when the mouse leaves the canvas.
        _cursor.Visibility = _movingPoint != null || IsInbound(e)
            ? Visibility.Visible
            : Visibility.Hidden;

        if (_movingPoint != null)
        {
            MovePoint(e.GetPosition(this));
        }

        if (ShowAxis)
        {
            var mousePosition = e.GetPosition(this);
            // During a drag the readout shows the clamped point that will be committed, not the
            // raw mouse position.
            var pointPosition = _dragState != null ? _dragPoint : ViewPointToPoint(mousePosition);
            _cursor.Text = $"({PointDisplayValueFormatter.Format(pointPosition.X)} {XUnit}, {_defaultValueDisplayFormatter.Format(pointPosition.Y)} {YUnit})";

            // During a drag the label follows the drag state's position rather than the mouse,
            // then sits 20 pixels above it.
            var cursorPosition = _dragState?.Position ?? mousePosition;

            _cursor.Margin = new Thickness(cursorPosition.X, cursorPosition.Y - 20, 0, 0);
            _cursor.Foreground = Color;
        }

        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Only the left button ends a drag; the final position is applied before committing.
        if (_movingPoint != null && e.ChangedButton == MouseButton.Left)
        {
            MovePoint(e.GetPosition(this));
            FinishDrag();
        }

        base.OnMouseUp(e);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // The insert only happens here when no point ellipse handled the press first;
        // Ellipse_MouseDown marks its event handled, so it does not bubble on to this handler.
        if (CanEdit && e.LeftButton == MouseButtonState.Pressed &&
            IsInbound(e) && TryInsertNewPointFromClick(e, out int newIndex))
        {
            // Inserting into Points has already rebuilt every child, so the new ellipse is found
            // by index; point ellipses come first among Ellipse children, in Points order.
            var newEllipse = Children.OfType<Ellipse>().ElementAtOrDefault(newIndex);
            if (newEllipse != null)
                SetMovingPoint(newEllipse, e.GetPosition(this));
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        _cursor.Visibility = _movingPoint != null || IsInbound(e)
            ? Visibility.Visible
            : Visibility.Hidden;
        base.OnMouseLeave(e);
    }

    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
        if (_movingPoint != null)
        {
            // If mouse capture is lost mid-drag, the drag still finishes, and the point is written
            // back if it moved.
            FinishDrag();
        }

        base.OnLostMouseCapture(e);
    }

    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
        if (_suppressNextContextMenu)
        {
            _suppressNextContextMenu = false;
            e.Handled = true;
            return;
        }

        base.OnContextMenuOpening(e);
    }

    private bool IsInbound(MouseEventArgs e)
    {
        var position = e.GetPosition(this);
        // Edges count as inside, so positions from 0 to ActualWidth and 0 to ActualHeight
        // inclusive are accepted.
        return position.X >= 0 && position.X <= ActualWidth && position.Y >= 0 && position.Y <= ActualHeight;
    }

    private bool TryInsertNewPointFromClick(MouseButtonEventArgs e, out int index)
    {
        index = -1;

        // Rounding is used only for the duplicate check; the unrounded click is what gets placed
        // and stored.
        var clickPosition = ViewPointToPoint(e.GetPosition(this));
        var originalClickPosition = clickPosition;

        // round x to nearest integer
        clickPosition.Offset(Math.Round(clickPosition.X) - clickPosition.X, 0);

        // Example: a click at X 40.4 rounds to 40, so no point is added if a point already has X
        // exactly 40.
        if (Points.Any(p => p.X == clickPosition.X))
            return false;

        var graphPoints = Points;
        // The new point goes right after the last point with a smaller X; with points at X 20, 50,
        // 80, a click at 60 gives index 2.
        index = graphPoints.IndexOf(graphPoints.LastOrDefault(p => p.X < originalClickPosition.X)) + 1;

        // The insert raises CollectionChanged, which runs RefreshAll, before this method returns.
        graphPoints.Insert(index, originalClickPosition);
        return true;
    }
    #endregion

    #region Creation/set position Ellipse & Polyline
    private Ellipse GetEllipse(double thickness, Brush fill, Brush stroke, Point point, string? toolTip = null)
    {
        var ellipse = new Ellipse
        {
            Width = thickness * 3, Height = thickness * 3, Fill = fill, Stroke = stroke, ToolTip = toolTip
        };

        SetPosition(ellipse, point);
        
        return ellipse;
    }

    private void SetMovingPoint(Ellipse ellipse, Point mouse)
    {
        var polylines = Children.OfType<Polyline>();

        // Both polylines are present only after RefreshAll has drawn a curve, which needs at least
        // two points and a non-zero size.
        if (polylines.Count() != 2)
        {
            return;
        }

        // The +1 skips the curve's first vertex, the extra start point at MinX that RefreshAll
        // adds before Points[0].
        var pointIndex = Children
                             .OfType<Ellipse>()
                             .ToList()
                             .IndexOf(ellipse) +
                         1;

        // Selecting can change SelectedIndex and so rebuild all children; the ellipse returned
        // here is the current one at the same index.
        SetSelectedIndexFromEllipse(ellipse, out Ellipse movingEllipse);

        var curvePolyline = polylines.FirstOrDefault(p => p.Name == CURVE_NAME);
        var fillPolyline = polylines.FirstOrDefault(p => p.Name == FILL_NAME);

        _dragIndex = SelectedIndex;
        // _dragOriginalPoint keeps the starting value, while _dragPoint is updated by each
        // MovePoint and committed by FinishDrag.
        _dragPoint = _dragOriginalPoint = Points[_dragIndex];
        _dragState = new GraphDragState(
            mouse,
            PointToViewPoint(_dragOriginalPoint),
            Keyboard.Modifiers.HasFlag(ModifierKeys.Shift),
            Keyboard.Modifiers.HasFlag(ModifierKeys.Control));

        _movingPoint = new MovingPoint(movingEllipse, (point, fe) =>
        {
            SetPosition(fe, point);
        }, pointIndex, curvePolyline, fillPolyline);
    }

    private void FinishDrag()
    {
        if (_movingPoint == null)
            return;

        // Copied to locals because the fields are cleared before Points is written, and that write
        // rebuilds the graph through CollectionChanged.
        var movingPoint = _movingPoint;
        var finalPoint = _dragPoint;
        var dragIndex = _dragIndex;

        // The fields are cleared first, so the redraw triggered by the write below sees no active
        // drag.
        _movingPoint = null;
        _dragState = null;
        movingPoint.Dispose();

        // A press without movement leaves Points untouched; the index check guards against the
        // collection shrinking during the drag.
        if (movingPoint.Moved && dragIndex >= 0 && dragIndex < Points.Count)
        {
            Points[dragIndex] = finalPoint;
        }
    }

    private Point ReverseRelativeToHeight(double x, double y)
    {
        return new Point(x, ActualHeight - y);
    }

    private Point ReverseRelativeToMax(double x, double y)
    {
        return new Point(x, MaxY - y);
    }

    private void Points_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RefreshAll();
    }

    /// <summary>
    /// Either argument may be null, for example on unload or when Points is cleared.
    /// </summary>
    private void Register(ObservableCollection<Point>? oldsPoints, ObservableCollection<Point>? newPoints)
    {
        if (oldsPoints != null)
        {
            oldsPoints.CollectionChanged -= Points_CollectionChanged;
        }

        if (newPoints != null)
        {
            newPoints.CollectionChanged += Points_CollectionChanged;
        }
    }

    private void RefreshHighlightedPointPosition()
    {
        // Both a null HighlightedPoint and a point at exactly (0, 0) hide the marker.
        if (HighlightedPoint.GetValueOrDefault() != default)
        {
            var highlightedPointPosition = PointToViewPoint(HighlightedPoint.Value);
            _highlightedPoint.Visibility = Visibility.Visible;
            SetPosition(_highlightedPoint, highlightedPointPosition);
        }
        else
        {
            _highlightedPoint.Visibility = Visibility.Hidden;
        }
    }
    private void RefreshAll()
    {
        UnsubscribeAllChildren();
        Children.Clear();

        // An empty result leaves the canvas blank; the range checks also keep Normalize from
        // dividing by zero or by a negative span.
        if (Points == null || MaxX <= MinX || MaxY <= MinY || Points.Count < 2 || ActualWidth == 0 || ActualHeight == 0)
        {
            return;
        }

        var lines = new List<Line>();
        var ellipses = new List<Ellipse>();
        var polyline = new Polyline { Stroke = Color, StrokeThickness = LINE_THICKNESS, Name = CURVE_NAME };

        // In edit mode the marker is a dashed 18-pixel ring in Color over the background;
        // otherwise it is a solid dot in EditColor, 9 pixels wide from the constructor.
        var ellipseBrush = CanEdit
            ? Color
            : EditColor;
        _highlightedPoint.Stroke = ellipseBrush;
        _highlightedPoint.Fill = CanEdit
            ? Background
            : ellipseBrush;
        _highlightedPoint.StrokeDashArray = CanEdit
            ? DoubleCollection.Parse("1.5 2")
            : null;
        _highlightedPoint.StrokeThickness = CanEdit
            ? LINE_THICKNESS
            : 1;
        
        if (CanEdit)
        {
            _highlightedPoint.Width = 18;
            _highlightedPoint.Height = 18;
        }
        
        RefreshHighlightedPointPosition();
        
        _cursor.Foreground = Color;

        if (ShowAxis)
        {
            // X axis along the bottom edge; the Y axis below runs 15 pixels past the top so the
            // top label has room.
            lines.Add(GetLine(LINE_THICKNESS, Color, ReverseRelativeToHeight(0, 0), ReverseRelativeToHeight(ActualWidth, 0)));
            lines.Add(GetLine(LINE_THICKNESS, Color, ReverseRelativeToHeight(0, 0), ReverseRelativeToHeight(0, ActualHeight + 15)));

            var axisColor = Color.Clone();
            axisColor.Opacity = 0.5;

            // Example: MinX 0 and MaxX 100 give 10 divisions, one grid line every tenth of the
            // width.
            int xAxisCount = GetAxisCount(MinX, MaxX);
            int yAxisCount = GetAxisCount(MinY, MaxY);

            // Grid lines start at i = 1 because the axes themselves cover position zero; the last
            // one falls on the far edge.
            foreach (var position in Enumerable.Range(1, xAxisCount).Select(i => i * (ActualWidth / xAxisCount)))
            {
                lines.Add(GetLine(1, axisColor, ReverseRelativeToHeight(position, 0),
                    ReverseRelativeToHeight(position, ActualHeight), ""));
            }

            foreach (var position in Enumerable.Range(1, yAxisCount).Select(i => i * (ActualHeight / yAxisCount)))
            {
                lines.Add(GetLine(1, axisColor, ReverseRelativeToHeight(0, position),
                    ReverseRelativeToHeight(ActualWidth, position), ""));
            }

            // add axis labels x
            var xAxisCountArray = Enumerable.Range(1, xAxisCount - 1).Select(Convert.ToDouble).ToArray();
            // X labels skip both ends (1 to count - 1), and only the rightmost one carries the
            // unit.
            var xAxisMax = xAxisCountArray[^1];
            foreach (var position in xAxisCountArray)
            {
                // Example: with 10 divisions over 0 to 100, division 3 is labelled 30.
                var value = Math.Round(position / xAxisCount * (MaxX - MinX) + MinX, 1);
                var point = ReverseRelativeToHeight(ActualWidth * position / xAxisCount, 0);
                var xUnit = position == xAxisMax ? XUnit : string.Empty;
                AddTextBlock(axisColor, $"{PointDisplayValueFormatter.Format(value)} {xUnit}", point, 3);
            }

            // add axis labels y
            var yAxisCountArray = Enumerable.Range(0, yAxisCount + 1).Select(Convert.ToDouble).ToArray();
            // Y labels include both the bottom (0) and the top (count); only the top label carries
            // the unit.
            var yAxisMax = yAxisCountArray[^1];
            foreach (var position in yAxisCountArray)
            {
                // Example: with 10 divisions over 0 to 100, division 4 is labelled 40 and placed
                // 40% of the height up.
                var value = Math.Round(position / yAxisCount * (MaxY - MinY) + MinY);
                var point = ReverseRelativeToHeight(0, ActualHeight * position / yAxisCount);
                var yUnit = position == yAxisMax ? YUnit : string.Empty;
                AddTextBlock(axisColor, $"{Convert.ToInt32(value)} {yUnit}", point, 3);
            }
        }

        // plot polyline
        var firstPoint = Points.First();
        // The curve is extended flat to MinX at the first point's Y, and to MaxX at the last
        // point's Y further down.
        var startPoint = PointToViewPoint(new Point(MinX, firstPoint.Y));
        polyline.Points.Add(startPoint);

        for (int i = 0; i < Points.Count; i++)
            // plot new points
        {
            var oldPoint = Points[i];
            var currentPoint = PointToViewPoint(oldPoint);
            polyline.Points.Add(currentPoint);

            if (CanEdit)
            {
                // The selected point is drawn at 18 pixels and the others at 9 (Width is thickness
                // times 3).
                int ellipseThickness = SelectedIndex == i ? 6 : 3;
                ellipses.Add(GetEllipse(ellipseThickness, EditColor, Color, currentPoint));
            }
        }

        var lastPoint = Points.Last();
        var endPoint = PointToViewPoint(new Point(MaxX, lastPoint.Y));
        polyline.Points.Add(endPoint);

        Brush fillColor;
        // Outside edit mode the fill is a vertical gradient between two alpha variants of Color,
        // starting 35% of the way down; in edit mode it is a flat 20% opacity.
        if (!CanEdit)
        {
            fillColor = new LinearGradientBrush(
                Color.Color.WithAlpha(45), 
                Color.Color.WithAlpha(00), 
                new Point(0, 0.35), new Point(0, 1));
        }
        else
        {
            fillColor = Color.WithOpacity(0.2);
        }

        // plot fill
        var backgroundPolyline = new Polyline
        {
            Fill = fillColor,
            Points = new PointCollection(polyline.Points
                .Concat(new[]
                {
                    PointToViewPoint(new Point(MaxX, MinY)),
                    PointToViewPoint(new Point(MinX, MinY)),
                    startPoint
                })),
            Name = FILL_NAME,
        };

        // The fill closes the curve down to MinY at both ends. The order children are added sets
        // the drawing order (fill, grid, curve, readout, points, marker) and keeps point ellipses
        // ahead of _highlightedPoint in the Ellipse index lookups.
        Children.Add(backgroundPolyline);

        // add lines
        foreach (var line in lines)
            Children.Add(line);

        // add polyline
        Children.Add(polyline);

        //add cursor
        Children.Add(_cursor);

        // Handlers attached here are detached by UnsubscribeAllChildren before the next rebuild or
        // on unload.
        foreach (var ellipse in ellipses)
        {
            ellipse.Cursor = Cursors.Hand;
            ellipse.MouseDown += Ellipse_MouseDown;
            ellipse.MouseMove += Ellipse_MouseMove;
            Children.Add(ellipse);
        }

        //add highlight
        Children.Add(_highlightedPoint);
    }

    private static Line GetLine(double thickness, Brush color, Point point1, Point point2, string dashPattern = "")
    {
        var line = new Line
        {
            Stroke = color, StrokeThickness = thickness, X1 = point1.X, X2 = point2.X, Y1 = point1.Y, Y2 = point2.Y
        };

        // An empty pattern, which every caller here passes, leaves the line solid.
        if (!string.IsNullOrEmpty(dashPattern))
        {
            line.StrokeDashArray = DoubleCollection.Parse(dashPattern);
        }

        return line;
    }

    private void AddTextBlock(Brush color, string text, Point point, double margin = 0.0)
    {
        var textBlock = new TextBlock { Text = text, Foreground = color };
        Children.Add(textBlock);

        // The text is placed margin pixels to the right of the point, with its top 15 + margin
        // pixels above it.
        Canvas.SetLeft(textBlock, point.X + margin);
        Canvas.SetTop(textBlock, point.Y - 15 - margin);
    }

    private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var ellipse = sender as Ellipse;
        // Selecting may rebuild the canvas, so the sender is replaced with the current ellipse at
        // the same index before it is used for a drag.
        SetSelectedIndexFromEllipse(ellipse, out var newEllipseAtIndex);
        ellipse = newEllipseAtIndex;

        // Deletion is a middle click while the right button is held, and is refused during a drag
        // or when only two points remain, the minimum RefreshAll draws.
        if (e.ChangedButton == MouseButton.Middle && e.RightButton == MouseButtonState.Pressed)
        {
            if (SelectedIndex >= 0 &&
                Points.Count > 2 &&
                _movingPoint == null)
            {
                var selectedIndex = SelectedIndex;
                // The selection moves to the previous point (or stays at 0) before the removal
                // triggers the redraw.
                SelectedIndex = Math.Max(SelectedIndex - 1, 0);
                Points.RemoveAt(selectedIndex);
            }

            _suppressNextContextMenu = true;
        }
        else if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed &&
                 _movingPoint == null)
        {
            SetMovingPoint(ellipse, e.GetPosition(this));
        }

        // Marking the event handled keeps the press from reaching the canvas's OnMouseDown, which
        // would insert a point.
        e.Handled = true;
    }

    private void Ellipse_MouseMove(object sender, MouseEventArgs e)
    {
        var ellipse = sender as Ellipse;
        if (ellipse == null)
            return;

        // Hovering selects the point; RefreshAll runs only when the index actually changes, and
        // then enlarges that point's ellipse.
        SetSelectedIndexFromEllipse(ellipse, out _);
    }

    private void UnsubscribeAllChildren()
    {
        foreach (var ellipse in Children.OfType<Ellipse>())
        {
            ellipse.MouseDown -= Ellipse_MouseDown;
            ellipse.MouseMove -= Ellipse_MouseMove;
        }
    }

    private void SetSelectedIndexFromEllipse(Ellipse ellipse, out Ellipse newEllipseAtIndex)
    {
        // The index among Ellipse children equals the point index. Setting SelectedIndex may
        // rebuild the canvas, so the list is read again afterwards.
        var ellipses = Children.OfType<Ellipse>().ToList();
        SelectedIndex = ellipses.IndexOf(ellipse);
        newEllipseAtIndex = Children.OfType<Ellipse>().ToList().ElementAt(SelectedIndex);
    }

    /// <summary>
    /// Centres the element on the point using its set Width and Height, not its measured size.
    /// </summary>
    private static void SetPosition(FrameworkElement frameworkElement, Point point)
    {
        SetPositionX(frameworkElement, point);
        SetPositionY(frameworkElement, point);
    }

    private static void SetPositionY(FrameworkElement frameworkElement, Point point)
    {
        Canvas.SetTop(frameworkElement, point.Y - frameworkElement.Height / 2);
    }

    private static void SetPositionX(FrameworkElement frameworkElement, Point point)
    {
        Canvas.SetLeft(frameworkElement, point.X - frameworkElement.Width / 2);
    }

    private static int GetAxisCount(double min, double max)
    {
        double delta = max - min;
        // Picks the first (largest) step giving at least 5 divisions. Example: 0 to 60 skips 100
        // (0.6 divisions) and takes 10, giving 6. The ?? 1 covers spans too small for any step.
        double divider = new double?[] { 10000, 5000, 2000, 1000, 500, 100, 10, 5, 2, 1, 0.5, 0.2, 0.1 }
                             .FirstOrDefault(x => delta / x >= 5) ??
                         1;

        return Convert.ToInt32(Math.Floor((max - min) / divider));
    }

    private static double Normalize(double value, double min, double max)
    {
        // Example: 25 in 0 to 100 gives 0.25.
        return (value - min) / (max - min);
    }

    /// <summary>
    /// Curve units to canvas pixels: MinX..MaxX spans the width, and MinY..MaxY the height from the
    /// bottom up.
    /// </summary>
    private Point PointToViewPoint(Point point)
    {
        return ReverseRelativeToHeight(Normalize(point.X, MinX, MaxX) * ActualWidth, Normalize(point.Y, MinY, MaxY) * ActualHeight);
    }

    /// <summary>
    /// Inverse of PointToViewPoint. Example: 200 by 100 pixels over 0 to 100 on both axes, pixel
    /// (50, 25) maps to (25, 75).
    /// </summary>
    private Point ViewPointToPoint(Point viewPoint)
    {
        var relative = ReverseRelativeToHeight(viewPoint.X, viewPoint.Y);
        return new Point(MinX + relative.X / ActualWidth * (MaxX - MinX), MinY + relative.Y / ActualHeight * (MaxY - MinY));
    }

    /// <summary>
    /// Moves the dragged point with the mouse, kept inside the graph and between its neighbours'
    /// X, so the points stay ordered. The point is written back to Points only when the drag ends.
    /// </summary>
    private void MovePoint(Point mouse)
    {
        var position = _dragState!.Move(mouse,
            Keyboard.Modifiers.HasFlag(ModifierKeys.Shift),
            Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        var point = ViewPointToPoint(position);

        // The neighbours' X values bound the drag; the first and last points are bounded by MinX
        // and MaxX instead.
        var minX = _dragIndex > 0 ? Points[_dragIndex - 1].X : MinX;
        var maxX = _dragIndex < Points.Count - 1 ? Points[_dragIndex + 1].X : MaxX;
        // Example: with neighbours at X 30 and 60, dragging to X 75 gives X 60; Y is clamped to
        // MinY..MaxY the same way.
        point = new Point(Math.Min(Math.Max(point.X, minX), maxX), Math.Min(Math.Max(point.Y, MinY), MaxY));

        _dragPoint = point;
        var viewPoint = PointToViewPoint(point);
        // The drag state and the ellipse both receive the clamped view position, so the point on
        // screen never leaves its allowed range.
        _dragState.SetPosition(viewPoint);
        _movingPoint!.Move(viewPoint);
    }
    #endregion
}
