/*
 * Two prerequisite severities; ShowStopper is 0 and therefore the default value.
 */
namespace GalraNo.Api.Nexus.ServiceManager.Common.Enums
{
    public enum PrerequisiteSeverity
    {
        ShowStopper = 0,
        Warning = 1
    }
}
