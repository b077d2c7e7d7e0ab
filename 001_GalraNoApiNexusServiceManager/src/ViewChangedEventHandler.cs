/*
 * Signature for INavigationProvider.ViewChanged handlers, taking the sender and a
 * ViewChangedEventArgs.
 */
namespace GalraNo.Api.Nexus.ServiceManager
{
    public delegate void ViewChangedEventHandler(object sender, ViewChangedEventArgs args);
}
