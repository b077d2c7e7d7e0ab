namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public interface IInstanceFreeEngine
    {
        /// <summary>
        /// Check database connection
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>Success or failure</returns>
        bool CheckConnection(string connectionString);

        /// <summary>
        /// Fetches site id from database
        /// </summary>
        /// <param name="connectionString">Connection string containing access to database</param>
        /// <returns>Site ID string</returns>
        string GetSiteId(string connectionString);
    }
}
