/*
 * Shows a string kind as a coloured Unicode glyph with a tooltip on a bold text block. When the
 * Kind dependency property changes, its callback calls ShowKind. ShowKind maps each known string
 * to a glyph, a brush and a tip and writes them to Text, Foreground and ToolTip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalraNo.Api.Nexus.ServiceManager.Controls
{
    /// <summary>
    /// Shows a status kind set by a view model (check, close, alert, help, reload, TimerSandEmpty,
    /// ChevronDoubleUp) as a coloured glyph with a tooltip.
    /// </summary>
    public class StatusIcon : TextBlock
    {
        /// <summary>
        /// The default is null, and the callback runs only when the value changes, so the initial
        /// null never reaches ShowKind and the block starts without text.
        /// </summary>
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(string), typeof(StatusIcon),
                new PropertyMetadata(null, (d, e) => ((StatusIcon)d).ShowKind((string)e.NewValue)));

        public StatusIcon()
        {
            FontWeight = FontWeights.Bold;
            FontSize = 16;
        }

        public string Kind
        {
            get => (string)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private void ShowKind(string kind)
        {
            // Matching is exact and case-sensitive. A value such as "Check" falls to the default
            // case, which clears the glyph and the tooltip.
            switch (kind)
            {
                case "check":
                    Show("\u2714", Brushes.DarkGreen, "Passed");
                    break;
                case "close":
                    Show("\u2718", Brushes.DarkRed, "Failed");
                    break;
                case "alert":
                    Show("\u26A0", Brushes.DarkOrange, "Not run yet");
                    break;
                case "help":
                    Show("?", Brushes.DarkOrange, "Could not be determined");
                    break;
                case "reload":
                    Show("\u21BB", Brushes.DarkOrange, "The service is starting");
                    break;
                case "ChevronDoubleUp":
                    Show("\u00BB", Brushes.DarkOrange, "The service must be upgraded to report this");
                    break;
                case "TimerSandEmpty":
                    Show("\u231B", Brushes.Gray, "Checking");
                    break;
                default:
                    Show(string.Empty, Brushes.Black, null);
                    break;
            }
        }

        private void Show(string glyph, Brush brush, string tip)
        {
            Text = glyph;
            Foreground = brush;
            ToolTip = tip;
        }
    }
}
