// Stand-in for MahApps.Metro.IconPacks' PackIconMaterial: the icon is drawn as a short text (a thick minus sign, or the service's name).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    /// <summary>
    /// Only three kinds exist here; the icon pack's enum has many more, each drawn as a vector
    /// path.
    /// </summary>
    public enum PackIconMaterialKind { Dropbox, GoogleDrive, MinusThick }

    public class PackIconMaterial : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
            new PropertyMetadata(PackIconMaterialKind.Dropbox, (d, e) => ((PackIconMaterial)d).Draw()));

        public PackIconMaterial()
        {
            Draw();
        }

        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        private void Draw()
        {
            Content = new Viewbox { Child = new TextBlock { Text = Kind == PackIconMaterialKind.MinusThick ? "\u2212" : Kind.ToString(), FontWeight = FontWeights.Bold } };
        }
    }
}
