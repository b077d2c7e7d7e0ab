using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    public partial class AuditDatabase : UserControl
    {
    }
}
