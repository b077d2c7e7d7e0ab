namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// The setup choices shared by the screens (registered as a singleton).
    /// </summary>
    public class NewEnvironment : INewEnvironment
    {
        public bool AddNewEnvironment { get; set; }
        public bool ConfigurePatientApiAccess { get; set; }
    }
}
