// Stand-in for the MaterialDesignThemes package (not served here): a coloured bar holding its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Draws its Background behind its content, so the whole bar takes mouse input.
    /// </summary>
    public class ColorZone : ContentControl
    {
        public ColorZone()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x67, 0x3A, 0xB7));
            Foreground = Brushes.White;
            Padding = new Thickness(8);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ColorZone)) { VisualTree = border };
        }
    }
}
