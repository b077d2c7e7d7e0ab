namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IEnterpriseApiServiceAccountEngine
    {
        /// <summary>
        /// First will needs authKey from current environment's database and then calls
        /// Soft delete at enterprise api.
        /// </summary>
        void SoftDeleteEnterpriseApiServiceAccount();
    }
}
