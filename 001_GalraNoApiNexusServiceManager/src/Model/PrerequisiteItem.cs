using GalraNo.Api.Nexus.ServiceManager.Common.Enums;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The outcome of one prerequisite check.
    /// </summary>
    public class PrerequisiteItem
    {
        public string Name { get; set; }
        public string Information { get; set; }
        public bool Passed { get; set; }
        public PrerequisiteSeverity Severity { get; set; }
    }
}
