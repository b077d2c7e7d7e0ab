namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// A user holding an API user licence.
    /// </summary>
    public class ApiUsers
    {
        public string ProductId { get; set; }
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailLoginId { get; set; }
    }
}
