using System.Windows.Media;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    /// <summary>
    /// Display row for one prerequisite check; StatusColor is the brush for Status.
    /// </summary>
    public class PrerequisitesModel
    {
        public string Prerequisite { get; set; }
        public string Status { get; set; }
        public Brush StatusColor { get; set; }
        public string Details { get; set; }
    }
}
