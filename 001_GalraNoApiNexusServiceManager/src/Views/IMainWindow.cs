namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    /// <summary>
    /// The application's main window; the registered implementation is a Window.
    /// </summary>
    public interface IMainWindow
    {
    }
}
