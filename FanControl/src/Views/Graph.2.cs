/*
 * A Canvas that draws a curve through Points, given in data units bounded by MinX..MaxX and
 * MinY..MaxY. It can also draw an axis grid with labels, and editable round handles when CanEdit
 * is set. Loading, resizing, every dependency-property change except HighlightedPoint, and every
 * change to the Points collection all lead to RefreshAll. RefreshAll throws away every child and
 * rebuilds the canvas from scratch. The editing code finds a handle's point by its position among
 * the Ellipse children, so handle order must match Points order. Changing SelectedIndex itself
 * triggers a rebuild, which replaces every handle that is on screen at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FanControl.Views
{
    public partial class Graph : Canvas
    {
        /// <summary>
        /// The collection is watched through Register, so edits inside it also redraw, not only
        /// replacing the whole collection.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points",
            typeof(ObservableCollection<Point>), typeof(Graph), new FrameworkPropertyMetadata(
                new ObservableCollection<Point>(),
                new PropertyChangedCallback(PointsChangedCallback)));

        public static readonly DependencyProperty MinXProperty = DependencyProperty.Register("MinX",
            typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register("MinY",
            typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0,
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register("MaxX", typeof(double),
            typeof(Graph), new FrameworkPropertyMetadata(100.0,
                new PropertyChangedCallback(MaxXChanged)));

        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register("MaxY", typeof(double),
            typeof(Graph), new FrameworkPropertyMetadata(100.0,
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty YUnitProperty = DependencyProperty.Register("YUnit", typeof(string),
            typeof(Graph), new FrameworkPropertyMetadata("%",
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty XUnitProperty = DependencyProperty.Register("XUnit", typeof(string),
            typeof(Graph), new FrameworkPropertyMetadata("°C",
                new PropertyChangedCallback(PropertyChangedCallback)));

        private static readonly DefaultValueDisplayFormatter _defaultValueDisplayFormatter = new();

        public static readonly DependencyProperty PointDisplayValueFormatterProperty = DependencyProperty.Register(
            "PointDisplayValueFormatter", typeof(IValueDisplayFormatter), typeof(Graph),
            new FrameworkPropertyMetadata(_defaultValueDisplayFormatter,
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color",
            typeof(SolidColorBrush), typeof(Graph),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White),
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty EditColorProperty = DependencyProperty.Register("EditColor",
            typeof(Brush), typeof(Graph),
            new FrameworkPropertyMetadata(new SolidColorBrush(Colors.White),
                new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty ShowAxisProperty = DependencyProperty.Register("ShowAxis",
            typeof(bool), typeof(Graph),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register("CanEdit",
            typeof(bool), typeof(Graph),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// A change here only repositions the existing highlight ellipse; it skips the full
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty HighlightedPointProperty = DependencyProperty.Register(
            "HighlightedPoint", typeof(Point?), typeof(Graph),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HighlightedPointChangedCallback)));

        /// <summary>
        /// Writing a different value runs RefreshAll, which recreates all handles. WPF skips the
        /// callback when the value does not change.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex",
            typeof(int), typeof(Graph),
            new FrameworkPropertyMetadata(0, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// The names let SetMovingPoint tell the curve polyline from the fill polyline.
        /// </summary>
        private const string FILL_NAME = "fill";
        private const string CURVE_NAME = "curve";
        private const double LINE_THICKNESS = 1.25;
        /// <summary>
        /// Non-null while a handle drag is active; it blocks point removal and the start of a
        /// second drag.
        /// </summary>
        private MovingPoint _movingPoint;
        /// <summary>
        /// Created once in the constructor and re-added on every rebuild. Because it is also an
        /// Ellipse, it always sits after the handles in Children.
        /// </summary>
        private Ellipse _highlightedPoint;

        private TextBlock _cursor;
        /// <summary>
        /// One-shot flag set by a right-click on a handle, so the context menu that follows that
        /// click is swallowed once.
        /// </summary>
        private bool _suppressNextContextMenu;

        private static void PointsChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            // Moves the CollectionChanged subscription from the old collection to the new one
            // before redrawing.
            var oldPoints = args.OldValue as ObservableCollection<Point>;
            var newPoints = args.NewValue as ObservableCollection<Point>;

            var graph = dependencyObject as Graph;
            graph.Register(oldPoints, newPoints);
            PropertyChangedCallback(dependencyObject, args);
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as Graph).RefreshAll();
        }

        private static void MaxXChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as Graph).RefreshAll();

        }

        private static void HighlightedPointChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            (dependencyObject as Graph).RefreshHighlightedPointPosition();
        }

        public Graph()
        {
            // A transparent brush, unlike a null background, makes the empty area hit-testable, so
            // clicks on it reach OnMouseDown and can insert points.
            this.Background = new SolidColorBrush(Colors.Transparent);
            _cursor = new TextBlock() { Visibility = Visibility.Hidden };
            // Its size and brushes are overwritten on each RefreshAll. It is not hit-testable, so
            // it never takes clicks away from the handles beneath it.
            _highlightedPoint = GetEllipse(3, EditColor, EditColor, default);
            _highlightedPoint.IsHitTestVisible = false;
            Loaded += (s, e) =>
            {
                // Passing the same collection as old and new first removes and then re-adds the
                // handler, so repeated Loaded events leave exactly one subscription.
                Register(Points, Points);
                RefreshAll();
            };
            Unloaded += (s, e) =>
            {
                // Handlers are detached before the children are dropped; passing null as the new
                // collection only unsubscribes.
                UnsubscribeAllChildren();
                Register(Points, null);
                Children.Clear();
            };
            SizeChanged += (s, e) => RefreshAll();
        }

        #region "Public"
        public ObservableCollection<Point> Points
        {
            get { return (ObservableCollection<Point>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        public double MinX
        {
            get { return (double)GetValue(MinXProperty); }
            set { SetValue(MinXProperty, value); }
        }

        public double MinY
        {
            get { return (double)GetValue(MinYProperty); }
            set { SetValue(MinYProperty, value); }
        }

        public double MaxX
        {
            get { return (double)GetValue(MaxXProperty); }
            set { SetValue(MaxXProperty, value); }
        }

        public double MaxY
        {
            get { return (double)GetValue(MaxYProperty); }
            set { SetValue(MaxYProperty, value); }
        }

        public string YUnit
        {
            get { return (string)GetValue(YUnitProperty); }
            set { SetValue(YUnitProperty, value); }
        }

        public string XUnit
        {
            get { return (string)GetValue(XUnitProperty); }
            set { SetValue(XUnitProperty, value); }
        }

        public IValueDisplayFormatter PointDisplayValueFormatter
        {
            get { return (IValueDisplayFormatter)GetValue(PointDisplayValueFormatterProperty); }
            set { SetValue(PointDisplayValueFormatterProperty, value); }
        }

        public SolidColorBrush Color
        {
            get { return (SolidColorBrush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public Brush EditColor
        {
            get { return (Brush)GetValue(EditColorProperty); }
            set { SetValue(EditColorProperty, value); }
        }

        public bool ShowAxis
        {
            get { return (bool)GetValue(ShowAxisProperty); }
            set { SetValue(ShowAxisProperty, value); }
        }

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        public Point? HighlightedPoint
        {
            get { return (Point?)GetValue(HighlightedPointProperty); }
            set { SetValue(HighlightedPointProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Inserting into Points raises CollectionChanged, which runs RefreshAll synchronously.
            // The new handle therefore already exists at the insert index when it is looked up
            // below, and a drag starts on it at once.
            if (CanEdit && e.LeftButton == MouseButtonState.Pressed && IsInbound(e) && TryInsertNewPointFromClick(e, out var index))
            {
                var createdEllipse = Children.OfType<Ellipse>().ElementAtOrDefault(index);
                if (createdEllipse != null)
                {
                    SetMovingPoint(createdEllipse);
                }
            }
            base.OnMouseDown(e);

        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _cursor.Visibility = IsInbound(e) ? Visibility.Visible : Visibility.Hidden;
            base.OnMouseLeave(e);
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // The flag is cleared on first use, so only the menu right after a handle right-click
            // is suppressed.
            if (_suppressNextContextMenu)
            {
                _suppressNextContextMenu = false;
                e.Handled = true;
                return;
            }

            base.OnContextMenuOpening(e);
        }
        #endregion
        #region "Private"

        /// <summary>
        /// Bounds are inclusive: a position exactly on an edge, such as X equal to ActualWidth,
        /// still counts as inside.
        /// </summary>
        private bool IsInbound(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return !(p.X < 0) && !(p.X > ActualWidth) && !(p.Y < 0) && !(p.Y > ActualHeight);
        }

        /// <summary>
        /// The duplicate check compares existing X values with the click's X rounded to a whole
        /// unit, but the unrounded position is what gets inserted. For example, a click at X 42.3
        /// is rejected if a point has X 42; otherwise 42.3 is inserted.
        /// </summary>
        private bool TryInsertNewPointFromClick(MouseButtonEventArgs e, out int index)
        {
            index = -1;
            Point mousePosition = ViewPointToPoint(e.GetPosition(this));
            Point original = mousePosition;
            mousePosition.Offset(Math.Round(mousePosition.X) - mousePosition.X, 0);
            if (Points.Any(p => p.X == mousePosition.X))
            {
                return false;
            }

            // The new point goes right after the last point with a smaller X, which keeps an
            // X-sorted list sorted. If no point lies further left, LastOrDefault gives
            // default(Point), and unless that point is in the list, IndexOf returns -1, so
            // insertion is at 0.
            index = Points.IndexOf(Points.LastOrDefault(p => p.X < original.X)) + 1;
            Points.Insert(index, original);
            return true;
        }

        /// <summary>
        /// The diameter is thickness times 3: size 3 gives 9 px, size 6 gives 18 px. Width and
        /// Height must be set before SetPosition, which centres the element using them.
        /// </summary>
        private Ellipse GetEllipse(double thickness, Brush fill, Brush stroke, Point point, string toolTip = null)
        {
            var ellipse = new Ellipse()
            {
                Width = thickness * 3,
                Height = thickness * 3,
                Fill = fill,
                Stroke = stroke,
                ToolTip = toolTip
            };
            SetPosition(ellipse, point);
            return ellipse;
        }

        private void SetMovingPoint(Ellipse ellipse)
        {
            var polylines = Children.OfType<Polyline>();
            // Exactly two polylines, curve and fill, exist only after a complete RefreshAll; an
            // early return leaves none.
            if (polylines.Count() != 2)
            {
                return;
            }

            var index = Children.OfType<Ellipse>().ToList().IndexOf(ellipse);
            // The curve's first vertex is the extra point at MinX, so the point with index i sits
            // at curve vertex i + 1.
            index++;
            // Selecting can rebuild the canvas, so the drag is bound to the ellipse now present at
            // that index, not to the one passed in.
            SetSelectedIndexFromEllipse(ellipse, out Ellipse e);
            var curve = polylines.FirstOrDefault(p => p.Name == CURVE_NAME);
            var fill = polylines.FirstOrDefault(p => p.Name == FILL_NAME);
            // MovingPoint receives the live ellipse, a callback that centres it on a position, the
            // curve vertex index and both polylines.
            _movingPoint = new MovingPoint(e, (p, fe) => SetPosition(fe, p), index, curve, fill);
        }

        private Point ReverseRelativeToHeight(double x, double y)
        {
            return new Point(x, ActualHeight - y);
        }

        private Point ReverseRelativeToMax(double x, double y)
        {
            return new Point(x, MaxY - y);
        }

        private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshAll();
        }

        /// <summary>
        /// Either argument may be null: null old means nothing to detach, and null new means detach
        /// only.
        /// </summary>
        private void Register(ObservableCollection<Point> oldsPoints, ObservableCollection<Point> newPoints)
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
            // Both null and (0,0) count as no highlight, since GetValueOrDefault returns
            // default(Point) for null.
            if (HighlightedPoint.GetValueOrDefault() != default(Point))
            {
                Point viewPoint = PointToViewPoint(HighlightedPoint.Value);
                _highlightedPoint.Visibility = Visibility.Visible;
                SetPosition(_highlightedPoint, viewPoint);
            }
            else
            {
                _highlightedPoint.Visibility = Visibility.Hidden;
            }
        }

        private void RefreshAll()
        {
            // Handlers are detached before Clear so the discarded handles stay unsubscribed.
            UnsubscribeAllChildren();
            Children.Clear();

            // With fewer than two points, an empty or inverted range, or no layout size yet, the
            // canvas stays empty. The cursor and highlight ellipse are not re-added in that case.
            if (Points == null || MaxX <= MinX || MaxY <= MinY || Points.Count < 2 || ActualWidth == 0 ||
                ActualHeight == 0)
            {
                return;
            }

            var lines = new List<Line>();
            var highlightPoints = new List<Ellipse>();

            var polyline = new Polyline()
            {
                Stroke = Color,
                StrokeThickness = LINE_THICKNESS,
                Name = CURVE_NAME
            };

            var size = 3;
            var color = Color;
            // In edit mode the highlight becomes an 18 px dashed ring in the line colour, filled
            // with the background. Otherwise it is drawn in solid EditColor.
            var editColor = CanEdit ? color : EditColor;
            _highlightedPoint.Stroke = editColor;
            _highlightedPoint.Fill = CanEdit ? (Background as Brush) : editColor;
            _highlightedPoint.StrokeDashArray = CanEdit ? DoubleCollection.Parse("1.5 2") : null;
            _highlightedPoint.StrokeThickness = CanEdit ? LINE_THICKNESS : 1;
            if (CanEdit)
            {
                _highlightedPoint.Width = 18;
                _highlightedPoint.Height = 18;
            }
            // Called after the size changes above, so the centring uses the new Width and Height.
            RefreshHighlightedPointPosition();
            _cursor.Foreground = Color;
            Point p0;
            Point p2;
            Brush f;
            Polyline fillPolyline;
            if (ShowAxis)
            {
                lines.Add(GetLine(LINE_THICKNESS, Color, ReverseRelativeToHeight(0, 0),
                    ReverseRelativeToHeight(ActualWidth, 0)));
                // The vertical axis reaches 15 px above the top edge; the horizontal one runs
                // along the bottom.
                lines.Add(GetLine(LINE_THICKNESS, Color, ReverseRelativeToHeight(0, 0),
                    ReverseRelativeToHeight(0, ActualHeight + 15)));
                var light = Color.Clone();
                light.Opacity = 0.5;
                // For a 0..100 range, GetAxisCount returns 10, so grid lines fall at every tenth
                // of the width and height.
                var xAxisCount = GetAxisCount(MinX, MaxX);
                var yAxisCount = GetAxisCount(MinY, MaxY);

                // Grid lines start at i = 1; position 0 is already covered by the axes.
                foreach (var x in Enumerable.Range(1, xAxisCount).Select(i => i * (ActualWidth / xAxisCount)))
                {
                    lines.Add(GetLine(1, light, ReverseRelativeToHeight(x, 0), ReverseRelativeToHeight(x, ActualHeight)));
                }

                foreach (var y in Enumerable.Range(1, yAxisCount).Select(i => i * (ActualHeight / yAxisCount)))
                {
                    lines.Add(GetLine(1, light, ReverseRelativeToHeight(0, y), ReverseRelativeToHeight(ActualWidth, y)));
                }

                // X labels use offsets 1..count-1, skipping the origin and the right edge. With
                // MinX 0, MaxX 100 and a count of 10, the labels read 10 through 90, and only 90
                // carries XUnit.
                var maxX = xAxisCount - 1;
                var xOffsets = Enumerable.Range(1, maxX).Select(Convert.ToDouble).ToArray();
                var xOffsetMax = xOffsets[maxX - 1];

                foreach (var x in xOffsets)
                {
                    // Values are rounded to one decimal and passed through
                    // PointDisplayValueFormatter.
                    var value = Math.Round((x / xAxisCount) * (MaxX - MinX) + MinX, 1);
                    var point = ReverseRelativeToHeight(ActualWidth * x / xAxisCount, 0);
                    var unit = x == xOffsetMax ? XUnit : string.Empty;
                    AddTextBlock(light, PointDisplayValueFormatter.Format(value) + " " + unit, point, 3);
                }

                // Y labels use offsets 0..count inclusive, so both the bottom and the top are
                // labelled. The top label carries YUnit.
                var maxY = yAxisCount + 1;
                var yOffsets = Enumerable.Range(0, maxY).Select(Convert.ToDouble).ToArray();
                var yOffsetMax = yOffsets[maxY - 1];

                foreach (var y in yOffsets)
                {
                    // Y values are rounded to whole numbers and printed as integers without the
                    // formatter.
                    var value = Math.Round((y / yAxisCount) * (MaxY - MinY) + MinY);
                    var point = ReverseRelativeToHeight(0, ActualHeight * y / yAxisCount);
                    var unit = y == yOffsetMax ? YUnit : string.Empty;
                    AddTextBlock(light, Convert.ToInt32(value) + " " + unit, point, 3);
                }
            }

            // The curve starts at MinX at the first point's height, so the line runs flat from the
            // left edge to the first point.
            double previousMinX = MinX;
            {
                var p = Points.First();
                p0 = PointToViewPoint(new Point(previousMinX, p.Y));
                polyline.Points.Add(p0);

                for (int i = 0; i < Points.Count; i++)
                {
                    var point = Points[i];
                    var viewPoint = PointToViewPoint(point);
                    polyline.Points.Add(viewPoint);
                    if (CanEdit)
                    {
                        // The selected point's handle is drawn at size 6 (18 px) instead of 3 (9
                        // px).
                        var size2 = SelectedIndex == i ? 6 : size;
                        highlightPoints.Add(GetEllipse(size2, EditColor, color, viewPoint));
                    }
                }

                double postMaxX = MaxX;
                p = Points.Last();
                // The curve likewise extends flat from the last point to MaxX.
                p2 = PointToViewPoint(new Point(postMaxX, p.Y));
                polyline.Points.Add(p2);

                // In edit mode the fill is Color at 0.2 opacity. Otherwise it is a vertical
                // gradient between WithAlpha variants of Color, 45 and 0, from 35% down to the
                // bottom of the fill.
                f = CanEdit ? Color.WithOpacity(0.2) : new LinearGradientBrush(Extensions.WithAlpha(Color.Color, 45), Extensions.WithAlpha(Color.Color, 0), new Point(0, 0.35), new Point(0, 1));

                // The fill repeats the curve's vertices, then closes along the bottom edge through
                // (MaxX, MinY) and (MinX, MinY) back to p0.
                fillPolyline = new Polyline()
                {
                    Fill = f,
                    Points =
                        new PointCollection(polyline.Points.Concat(new[]
                        {
                            PointToViewPoint(new Point(MaxX, MinY)), PointToViewPoint(new Point(MinX, MinY)),
                            p0
                        })),
                    Name = FILL_NAME,
                };
            }

            // Children are added back to front: fill, axis and grid lines, curve, cursor, handles,
            // highlight. Axis labels were added before all of these. The handles must follow in
            // Points order for the index lookups to work.
            Children.Add(fillPolyline);
            foreach (var line in lines)
            {
                Children.Add(line);
            }

            Children.Add(polyline);
            Children.Add(_cursor);

            foreach (var ellipse in highlightPoints)
            {
                ellipse.Cursor = Cursors.Hand;
                ellipse.MouseDown += Ellipse_MouseDown;
                ellipse.MouseMove += Ellipse_MouseMove;
                Children.Add(ellipse);
            }

            // The highlight is added last, so it is the final Ellipse child and never shifts the
            // handle indices.
            Children.Add(_highlightedPoint);
        }

        private static Line GetLine(double thickness, Brush color, Point point1, Point point2, string dashPattern = "")
        {
            var line = new Line()
            {
                Stroke = color,
                StrokeThickness = thickness,
                X1 = point1.X,
                X2 = point2.X,
                Y1 = point1.Y,
                Y2 = point2.Y,
            };

            // An empty pattern, the default, leaves the line solid.
            if (!string.IsNullOrEmpty(dashPattern))
            {
                line.StrokeDashArray = DoubleCollection.Parse(dashPattern);
            }

            return line;
        }

        private void AddTextBlock(Brush color, string text, Point point, double margin = 0)
        {
            var textBlock = new TextBlock() { Text = text, Foreground = color };
            Children.Add(textBlock);
            SetLeft(textBlock, point.X + margin);
            // The text is placed above and to the right of the anchor: the 15 px lift keeps labels
            // at the bottom edge inside the canvas.
            SetTop(textBlock, point.Y - 15 - margin);
        }

        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var ellipse = sender as Ellipse;
            // Selecting can run RefreshAll and replace every handle, so later steps use the
            // ellipse found at the selected index.
            SetSelectedIndexFromEllipse(ellipse, out Ellipse newEllipseAtIndex);
            ellipse = newEllipseAtIndex;

            if (e.ChangedButton == MouseButton.Right && e.RightButton == MouseButtonState.Pressed)
            {
                // Removal needs more than two points, matching the two-point minimum RefreshAll
                // needs to draw, and no drag in progress.
                if (SelectedIndex >= 0 && Points.Count > 2 && _movingPoint == null)
                {
                    int pointToRemove = SelectedIndex;
                    // The index is saved before SelectedIndex moves to the previous point, clamped
                    // at 0. Both that change and RemoveAt trigger a rebuild.
                    SelectedIndex = Math.Max(SelectedIndex - 1, 0);
                    Points.RemoveAt(pointToRemove);
                }

                // Set even when no point was removed, so any right-click on a handle suppresses
                // the menu.
                _suppressNextContextMenu = true;
            }
            else if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed &&
                     _movingPoint == null)
            {
                SetMovingPoint(ellipse);
            }

            // Marking the event handled stops it from reaching the canvas's own mouse-down
            // handling, which would otherwise try to insert a point.
            e.Handled = true;
        }

        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering a handle selects it, and the graph is rebuilt when the selection changes.
            if (sender is Ellipse ellipse)
            {
                SetSelectedIndexFromEllipse(ellipse, out Ellipse newEllipse);
            }
        }

        private void UnsubscribeAllChildren()
        {
            // The highlight ellipse is included too, though it never subscribed; removing an
            // unattached handler has no effect.
            foreach (var c in Children.OfType<Ellipse>())
            {
                c.MouseDown -= Ellipse_MouseDown;
                c.MouseMove -= Ellipse_MouseMove;
            }
        }

        private void SetSelectedIndexFromEllipse(Ellipse ellipse, out Ellipse newEllipseAtIndex)
        {
            // The Ellipse list is built twice because setting SelectedIndex may rebuild Children
            // between the two reads.
            SelectedIndex = Children.OfType<Ellipse>().ToList().IndexOf(ellipse);
            newEllipseAtIndex = Children.OfType<Ellipse>().ToList().ElementAt(SelectedIndex);
        }

        /// <summary>
        /// Centres the element on the point using its Width and Height, so both must already be
        /// set.
        /// </summary>
        private static void SetPosition(FrameworkElement frameworkElement, Point point)
        {
            SetPositionX(frameworkElement, point);
            SetPositionY(frameworkElement, point);
        }

        private static void SetPositionY(FrameworkElement frameworkElement, Point point)
        {
            SetTop(frameworkElement, point.Y - frameworkElement.Height / 2);
        }

        private static void SetPositionX(FrameworkElement frameworkElement, Point point)
        {
            SetLeft(frameworkElement, point.X - frameworkElement.Width / 2);
        }

        /// <summary>
        /// Picks the first step from 10000 down to 0.1 that fits at least five times into the
        /// range, then returns how many whole steps fit. For any range of 0.5 or more, the result
        /// is at least 5. For example, 0..100 picks a step of 10 and returns 10. A range under 0.5
        /// falls back to a step of 1 and returns 0.
        /// </summary>
        private static int GetAxisCount(double min, double max)
        {
            var delta = max - min;
            var padding = delta switch
            {
                _ when (delta / 10000) >= 5 => 10000,
                _ when (delta / 5000) >= 5 => 5000,
                _ when (delta / 2000) >= 5 => 2000,
                _ when (delta / 1000) >= 5 => 1000,
                _ when (delta / 500) >= 5 => 500,
                _ when (delta / 100) >= 5 => 100,
                _ when (delta / 10) >= 5 => 10,
                _ when (delta / 5) >= 5 => 5,
                _ when (delta / 2) >= 5 => 2,
                _ when (delta / 1) >= 5 => 1,
                _ when (delta / .5) >= 5 => 0.5,
                _ when (delta / .2) >= 5 => 0.2,
                _ when (delta / .1) >= 5 => 0.1,
                _ => 1d
            };

            return Convert.ToInt32(Math.Floor((max - min) / padding));
        }

        private static double Normalize(double value, double min, double max)
        {
            // Maps a value to its fraction of the range: 50 in 0..100 gives 0.5, and a value
            // outside the range falls outside 0..1.
            return (value - min) / (max - min);
        }

        #endregion
    }
}
