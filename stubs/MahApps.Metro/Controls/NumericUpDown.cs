// Stand-in for MahApps.Metro's NumericUpDown: a text box holding a number kept between Minimum and Maximum.
// Typed text is taken on Enter or when the box loses focus; the Up and Down keys step by Interval.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A TextBox here; MahApps' NumericUpDown is a templated control with its own up and down
    /// buttons.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged;

        private double minimum = double.MinValue, maximum = double.MaxValue;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum are plain properties here, not dependency properties as in MahApps,
        /// so they cannot be bound or styled.
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; CoerceValue(ValueProperty); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; CoerceValue(ValueProperty); }
        }

        public double Interval { get; set; } = 1;

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (NumericUpDown)d;
            var number = (double?)value;
            if (number == null) return null;
            if (number < box.minimum) return box.minimum;
            if (number > box.maximum) return box.maximum;
            return number;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericUpDown)d;
            var value = (double?)e.NewValue;
            box.Text = value?.ToString(CultureInfo.CurrentCulture) ?? "";
            box.ValueChanged?.Invoke(box, new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, value));
        }

        private void TakeText()
        {
            double number;
            if (string.IsNullOrWhiteSpace(Text)) SetCurrentValue(ValueProperty, null);
            else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)) SetCurrentValue(ValueProperty, number);
            Text = Value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TakeText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) TakeText();
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                TakeText();
                SetCurrentValue(ValueProperty, (Value ?? 0) + (e.Key == Key.Up ? Interval : -Interval));
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
