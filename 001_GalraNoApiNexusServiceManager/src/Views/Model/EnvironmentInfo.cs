/*
 * Holds the display data for one environment: name, version, status text and colour, and site id.
 */
using System.Windows.Media;

namespace GalraNo.Api.Nexus.ServiceManager.Views.Model
{
    public class EnvironmentInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Status { get; set; }
        public Brush StatusColor { get; set; }
        public string SiteId { get; set; }
    }
}
