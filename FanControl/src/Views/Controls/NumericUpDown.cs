/*
 * A numeric entry control built in code: a small label above a text box, with + and − buttons
 * beside them, all driven by the Value dependency property. Value is held to optional inclusive
 * MinValue/MaxValue bounds and one decimal place, and to whole numbers unless DecimalEnabled is
 * set. Changes to Value flow through SyncValue, which rounds the value and writes the text, adding
 * Unit when the box is unfocused. Typed text flows back through GetValueOrDefault on Enter or
 * focus loss, with keystrokes and pastes filtered first. Validate is shared by the button
 * commands, parsing, pasting and text sync.
 */
using FanControl.MVVM;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace FanControl.Views.Controls
{
    public partial class NumericUpDown : Grid
    {
        /// <summary>
        /// Each change reruns SyncValue and re-queries both step commands, so the +/− buttons
        /// enable or disable for the new value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));

        /// <summary>
        /// A null bound leaves that side open; moving a bound clamps Value into range.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double?), typeof(NumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinMaxChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double?), typeof(NumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinMaxChanged));

        public static readonly DependencyProperty LabelProperty =
         DependencyProperty.Register(nameof(Label), typeof(string), typeof(NumericUpDown), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, LabelChanged));

        public static readonly DependencyProperty UnitProperty =
           DependencyProperty.Register(nameof(Unit), typeof(string), typeof(NumericUpDown), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, UnitChanged));

        /// <summary>
        /// Turning decimals on or off reruns SyncValue, which rewrites the text only if the current
        /// value passes the new rule.
        /// </summary>
        public static readonly DependencyProperty DecimalEnabledProperty =
            DependencyProperty.Register(nameof(DecimalEnabled), typeof(bool), typeof(NumericUpDown), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DecimalEnabledChanged));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register(nameof(TextBoxStyle), typeof(Style), typeof(NumericUpDown), new FrameworkPropertyMetadata(default(Style), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TextBoxStyleChanged));

        private static void TextBoxStyleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
          => (dependencyObject as NumericUpDown).SyncTextBoxStyle();

        private static void DecimalEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
          => (dependencyObject as NumericUpDown).SyncValue();

        private static void UnitChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
          => (dependencyObject as NumericUpDown).SyncValue();

        private static void LabelChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The label text is copied directly into the inner TextBlock; it has no binding of its
            // own.
            var self = dependencyObject as NumericUpDown;
            self._label.Text = self.Label;
        }

        private static void ValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var self = (dependencyObject as NumericUpDown);
            self.SyncValue();
            RaiseCanExecute(self);
        }

        private static void MinMaxChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var self = (dependencyObject as NumericUpDown);
            // Clamping may set Value, which also runs ValueChanged and its text sync before the
            // commands are re-queried here.
            self.ClampValueWithMinMax();
            RaiseCanExecute(self);
        }

        private readonly Button _up;
        private readonly Button _down;
        private readonly TextBlock _label;
        private readonly TextBox _textBox;

        /// <summary>
        /// Only commands of the project's Command type are notified; any other ICommand fails the
        /// cast and is skipped.
        /// </summary>
        private static void RaiseCanExecute(NumericUpDown numericUpDown)
        {
            (numericUpDown._up.Command as Command)?.RaiseCanExecuteChanged();
            (numericUpDown._down.Command as Command)?.RaiseCanExecuteChanged();
        }

        public NumericUpDown()
        {
            // The text box must exist before SyncTextBoxStyle runs, because that method returns
            // early while _textBox is null.
            _textBox = new TextBox { Padding = new Thickness(2) };
            SyncTextBoxStyle();

            // CanExecute validates the same value that Execute would assign. With MaxValue 100,
            // Value 100 steps to 101, which fails Validate, so + is disabled.
            _up = new Button
            {
                Command = new Command(() => Value = GetUpValue(), () => Validate(GetUpValue())),
                Content = "+",
                Margin = new Thickness(0, 2, 0, 2),
                Padding = new Thickness(0, -2, 0, 0),
                Height = 15,
                Width = 15,
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0)
            };
            _up.SetResourceReference(StyleProperty, "MaterialDesignFlatSecondaryButton");

            _down = new Button
            {
                Command = new Command(() => Value = GetDownValue(), () => Validate(GetDownValue())),
                Content = "-",
                Margin = new Thickness(0),
                Padding = new Thickness(0, -2, 0, 0),
                Height = 15,
                Width = 15,
                Background = new SolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0)
            };
            _down.SetResourceReference(StyleProperty, "MaterialDesignPaperButton");
            // The − button's foreground follows the text box, so it takes the error colour
            // together with it.
            _down.SetBinding(Control.ForegroundProperty, new Binding(nameof(TextBox.Foreground)) { Source = _textBox });

            _label = new TextBlock() { Text = string.Empty, Opacity = 0.56, FontSize = 10, Margin = new Thickness(0, 2, 0, 0), Padding = new Thickness(0) };
            _label.SetResourceReference(StyleProperty, "MaterialDesignTextBlock");


            // Row 0 holds the label and row 1 the text box in the star-sized column; the button
            // stack sits in the auto-sized column and spans both rows.
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            var stackPanelUpAndDown = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Children =
                {
                    _up,
                    _down
                },
            };

            SetRow(_label, 0);
            SetRow(_textBox, 1);
            SetColumn(_textBox, 0);
            SetColumn(stackPanelUpAndDown, 1);
            SetRow(stackPanelUpAndDown, 0);
            SetRowSpan(stackPanelUpAndDown, 2);

            // The descriptor lets the control watch its own Validation.HasError, which has no
            // change callback here.
            _hasErrorProperty = DependencyPropertyDescriptor.FromProperty(Validation.HasErrorProperty, typeof(NumericUpDown));
            Children.Add(_label);
            Children.Add(_textBox);
            Children.Add(stackPanelUpAndDown);
            SyncValidationState();

            Loaded += NumericUpDown_Loaded;
            Unloaded += NumericUpDown_Unloaded;
        }

        /// <summary>
        /// Handlers are attached on load and removed on unload. Descriptor value-changed
        /// subscriptions keep a reference to this control until they are removed.
        /// </summary>
        private void NumericUpDown_Loaded(object sender, RoutedEventArgs e)
        {
            _textBox.PreviewTextInput += TextBox_PreviewTextInput;
            _textBox.GotFocus += TextBox_GotFocus;
            _textBox.LostFocus += TextBox_LostFocus;
            _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;

            _label.MouseDown += Label_MouseDown;

            DataObject.AddPastingHandler(_textBox, DataObjectPastingEventHandler);

            _hasErrorProperty.AddValueChanged(this, ValidationStateChanged);
            // Re-synced because HasError may have changed while the control was unloaded.
            SyncValidationState();
        }

        private void NumericUpDown_Unloaded(object sender, RoutedEventArgs e)
        {
            _textBox.PreviewTextInput -= TextBox_PreviewTextInput;
            _textBox.GotFocus -= TextBox_GotFocus;
            _textBox.LostFocus -= TextBox_LostFocus;
            _textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;

            _label.MouseDown -= Label_MouseDown;

            DataObject.RemovePastingHandler(_textBox, DataObjectPastingEventHandler);

            _hasErrorProperty.RemoveValueChanged(this, ValidationStateChanged);
        }

        private void ValidationStateChanged(object sender, EventArgs e) => SyncValidationState();

        /// <summary>
        /// Focus and select-all are queued on the dispatcher, so they run after the current mouse
        /// event has been processed.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e) => Dispatcher.BeginInvoke((Action)(() =>
                                                                              {
                                                                                  _textBox.Focus();
                                                                                  _textBox.SelectAll();
                                                                              }));

        /// <summary>
        /// Steps down by 1, but lands on MinValue when the step would cross it. For example, Value
        /// 0.5 with Min 0 gives 0. Value 0 with Min 0 gives −1, which Validate rejects, so the
        /// command is disabled.
        /// </summary>
        private double GetDownValue()
            => (MinValue is double minValue && Value > minValue) && (Value - 1) < minValue
                ? minValue
                : Value - 1;

        /// <summary>
        /// Mirrors GetDownValue. Value 99.5 with Max 100 gives 100 instead of 100.5.
        /// </summary>
        private double GetUpValue()
            => MaxValue is double maxValue && Value < maxValue && (Value + 1) > maxValue
                ? maxValue
                : Value + 1;

        /// <summary>
        /// Up and Down reuse the button commands, and Enter commits the typed text. Handled keys
        /// are marked so the text box does not act on them, and every other key returns early
        /// untouched.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs eventArgs)
        {
            switch (eventArgs.Key)
            {
                case Key.Up:
                    if (_up.Command is ICommand up && up.CanExecute(null))
                    {
                        up.Execute(null);
                    }
                    break;
                case Key.Down:
                    if (_down.Command is ICommand down && down.CanExecute(null))
                    {
                        down.Execute(null);
                    }
                    break;
                // Text that fails to parse or validate leaves Value unchanged.
                case Key.Enter:
                    eventArgs.Handled = true;

                    if (sender is TextBox tb)
                        Value = GetValueOrDefault(tb, Value);

                    break;
                default:
                    return;
            }

            eventArgs.Handled = true;
        }

        public bool DecimalEnabled
        {
            get => (bool)GetValue(DecimalEnabledProperty);
            set => SetValue(DecimalEnabledProperty, value);
        }

        public string Unit
        {
            get => (string)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Style TextBoxStyle
        {
            get => (Style)GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        public double? MinValue
        {
            get => (double?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double? MaxValue
        {
            get => (double?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox t)
            {
                // Clearing the local foreground lets the label fall back to its style, undoing the
                // highlight set in TextBox_GotFocus.
                _label.ClearValue(TextBlock.ForegroundProperty);
                _label.Opacity = 0.56;

                // Assigning an unchanged Value raises no property change, so SyncValue would not
                // add the unit. The unit is appended here instead: focused text "50" with Value 50
                // and Unit "%" becomes "50 %".
                Value = GetValueOrDefault(t, Value);
                if (!string.IsNullOrEmpty(Unit) && !t.Text.EndsWith(Unit))
                {
                    t.Text = Value + " " + Unit;
                }
            }
        }

        /// <summary>
        /// Parses only the text before the first space, so "50 %" reads as 50, using the current
        /// culture. The number must pass Validate before it is rounded to one decimal; otherwise
        /// the caller's default is returned.
        /// </summary>
        private double GetValueOrDefault(TextBox t, double @default)
#nullable disable
            => double.TryParse(t.Text.Split(' ')[0], out var v) && Validate(v)
#nullable restore
            ? Math.Round(v, 1)
            : @default;

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The unit suffix is stripped so only the number is edited; the selection is queued so
            // it lands after focus handling finishes.
            _textBox.Text = _textBox.Text.Split(' ')[0];
            Dispatcher.BeginInvoke((Action)(() => _textBox.Select(0, _textBox.Text.Length)));

            _label.SetResourceReference(TextBlock.ForegroundProperty, "MaterialDesign.Brush.Secondary");
            _label.Opacity = 1;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox t)
            {
                // Checks the text as it would look after this keystroke. Input is rejected unless
                // that text parses, or ends with the culture's decimal separator or "0", so "12."
                // is allowed mid-typing. Bounds are checked only on commit.
                string text = GetTextAndPad(e, t);
                e.Handled = !double.TryParse(text, out _) && !text.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) && !text.EndsWith("0");
            }
        }

        private void DataObjectPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // Only the pasted string is checked, not the text it would produce, and it must
                // parse and pass Validate. Non-text pastes are cancelled.
                if (!double.TryParse(
                    (string)e.DataObject.GetData(typeof(string)),
                    out double value) || !Validate(value))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void SyncValue()
        {
            // Setting the rounded value re-enters ValueChanged and this method, so the text is
            // written from the rounded value. For example, 12.34 becomes 12.3.
            var round = Math.Round(Value, 1);
            if (round != Value)
                Value = round;

            // Values that fail Validate, such as an out-of-range value from a binding, leave the
            // previous text in place.
            if (Validate(Value))
                _textBox.Text = Value + (_textBox.IsFocused ? string.Empty : " " + Unit);
        }

        private readonly DependencyPropertyDescriptor _hasErrorProperty;

        private void SyncValidationState()
        {
            // An error on this control's own binding gives the text box an error-coloured bottom
            // border and text. Clearing the local values afterwards lets the style take over
            // again.
            if (Validation.GetHasError(this))
            {
                _textBox.SetResourceReference(Control.BorderBrushProperty, "MaterialDesign.Brush.ValidationError");
                _textBox.BorderThickness = new Thickness(0, 0, 0, 2);
                _textBox.SetResourceReference(Control.ForegroundProperty, "MaterialDesign.Brush.ValidationError");
            }
            else
            {
                _textBox.ClearValue(Control.BorderBrushProperty);
                _textBox.ClearValue(Control.BorderThicknessProperty);
                _textBox.ClearValue(Control.ForegroundProperty);
            }
        }

        private void SyncTextBoxStyle()
        {
            if (_textBox is null)
            {
                return;
            }

            // An explicit TextBoxStyle wins; otherwise the "SecondaryTextBox" resource is used and
            // follows resource changes.
            if (TextBoxStyle is not null)
            {
                _textBox.Style = TextBoxStyle;
                return;
            }

            _textBox.SetResourceReference(StyleProperty, "SecondaryTextBox");
        }

        private bool Validate(double value)
        {
            // Both bounds are inclusive. With Min 0, Max 100 and decimals off, 50 passes, while
            // 50.5 and 101 fail.
            var isWhole = value.RoundToInt32() == value;
            var valueLargerThanMin = MinValue is double min ? value >= min : true;
            var valueSmallerThanMax = MaxValue is double max ? max >= value : true;
            var isValidDecimal = DecimalEnabled || isWhole;
            return valueLargerThanMin && valueSmallerThanMax && isValidDecimal;
        }

        /// <summary>
        /// Pulls Value into the bounds after a bound moved; a null bound leaves that side open.
        /// </summary>
        private void ClampValueWithMinMax()
        {
            // MinValue is checked first, and only one side is adjusted per call.
            if (MinValue is double min && Value < min)
                Value = min;
            else if (MaxValue is double max && Value > max)
                Value = max;
        }

        private static string GetTextAndPad(TextCompositionEventArgs e, TextBox textBox)
        {
            var result = GetText(e, textBox);
            // A lone "-" is padded to "-0" so that typing a leading minus passes the parse check.
            if (result == "-")
            {
                result += "0";
            }

            return result;
        }

        /// <summary>
        /// When the whole text is selected, which includes empty text, the result is just the typed
        /// input. Otherwise the selection is replaced at its start: "12" with the caret at the end
        /// plus "5" gives "125".
        /// </summary>
        private static string GetText(TextCompositionEventArgs e, TextBox textBox)
            => textBox.SelectionLength == textBox.Text.Length
                ? e.Text
                : textBox.Text
                    .Remove(textBox.SelectionStart, textBox.SelectionLength)
                    .Insert(textBox.SelectionStart, e.Text);
    }
}
