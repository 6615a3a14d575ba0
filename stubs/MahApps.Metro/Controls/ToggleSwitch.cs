// Stand-in for MahApps.Metro's ToggleSwitch: a check box whose state is IsOn; Toggled is raised whenever IsOn changes.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A CheckBox here; MahApps' ToggleSwitch is a HeaderedContentControl with its own template.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOnChanged));

        public event RoutedEventHandler Toggled;

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            SetCurrentValue(IsOnProperty, true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            SetCurrentValue(IsOnProperty, false);
        }

        private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggle = (ToggleSwitch)d;
            toggle.SetCurrentValue(IsCheckedProperty, e.NewValue);
            toggle.Toggled?.Invoke(toggle, new RoutedEventArgs());
        }
    }
}
