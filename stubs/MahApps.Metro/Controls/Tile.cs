// Stand-in for MahApps.Metro's Tile: a button in the accent colour that shows its Title.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class Tile : Button
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(Tile),
            new PropertyMetadata(null, (d, e) => ((Tile)d).Content = e.NewValue));

        public Tile()
        {
            SetResourceReference(BackgroundProperty, "AccentBrush");
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
