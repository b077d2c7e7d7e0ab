using System.Windows;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// A data source name and the connection string stored for it, with the display state of its
    /// row.
    /// </summary>
    public class DSNDetail
    {
        public string DSN { get; set; }
        public string ConnectionString { get; set; }
        public string PasswordMaskedConnectionString { get; set; }
        public Visibility AddButtonVisibility { get; set; }
        public Visibility EditButtonVisibility { get; set; }
    }
}
