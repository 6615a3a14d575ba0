// Stand-in for MahApps.Metro's RangeSlider: two sliders, one for the lower and one for the upper end of a range.
// RangeSelectionChanged is raised when either end changes.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class RangeSelectionChangedEventArgs<T> : RoutedEventArgs
    {
        public RangeSelectionChangedEventArgs(T newLowerValue, T newUpperValue)
        {
            NewLowerValue = newLowerValue;
            NewUpperValue = newUpperValue;
        }

        public T NewLowerValue { get; }
        public T NewUpperValue { get; }
    }

    /// <summary>
    /// Unlike MahApps' RangeSlider, which derives from RangeBase, this one has no Minimum or
    /// Maximum of its own.
    /// </summary>
    public class RangeSlider : ContentControl
    {
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(nameof(LowerValue), typeof(double), typeof(RangeSlider),
            new PropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(nameof(UpperValue), typeof(double), typeof(RangeSlider),
            new PropertyMetadata(0.0, OnRangeChanged));

        public event System.EventHandler<RangeSelectionChangedEventArgs<double>> RangeSelectionChanged;

        // Apartment numbers run 0 to 1023; a value past the sliders' end is kept, only the thumb stops at the end.
        private readonly Slider lower = new Slider { Maximum = 1023 }, upper = new Slider { Maximum = 1023 };
        private bool showing;

        public RangeSlider()
        {
            var panel = new StackPanel();
            panel.Children.Add(lower);
            panel.Children.Add(upper);
            Content = panel;
            lower.ValueChanged += (s, e) => { if (!showing) LowerValue = e.NewValue; };
            upper.ValueChanged += (s, e) => { if (!showing) UpperValue = e.NewValue; };
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double UpperValue
        {
            get { return (double)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (RangeSlider)d;
            slider.showing = true;
            (e.Property == LowerValueProperty ? slider.lower : slider.upper).Value = (double)e.NewValue;
            slider.showing = false;
            slider.RangeSelectionChanged?.Invoke(slider, new RangeSelectionChangedEventArgs<double>(slider.LowerValue, slider.UpperValue));
        }
    }
}
