/*
 * Two horizontal positions for buttons; Left is 0 and therefore the default, and Right is 1.
 */
using System.Windows.Controls;
using Application = System.Windows.Application;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
namespace GalraNo.Api.Nexus.ServiceManager.Controls
{
    public enum ButtonAlignment
    {
        Left = 0,
        Right = 1
    }
}
