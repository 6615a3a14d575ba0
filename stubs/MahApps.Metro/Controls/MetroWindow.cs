// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window that takes its colours from the theme dictionary merged into it.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, "ThemeBackgroundBrush");
            SetResourceReference(ForegroundProperty, "ThemeForegroundBrush");
        }
    }
}
