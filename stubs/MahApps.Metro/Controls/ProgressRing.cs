// Stand-in for MahApps.Metro's ProgressRing: an indeterminate progress bar, shown only while IsActive.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Derives from ProgressBar here; MahApps' ProgressRing is its own templated control.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, (d, e) => ((ProgressRing)d).Show((bool)e.NewValue)));

        public ProgressRing()
        {
            Show(IsActive);
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void Show(bool active)
        {
            IsIndeterminate = active;
            Visibility = active ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
