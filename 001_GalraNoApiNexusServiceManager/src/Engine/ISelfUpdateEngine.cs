/*
 * Declares update checks, one with a message flag and one returning a bool, plus self-updating.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface ISelfUpdateEngine
    {
        void CheckForUpdates(bool showMessage);
        bool CheckForUpdatesSilently();

        void SelfUpdate();
    }
}
