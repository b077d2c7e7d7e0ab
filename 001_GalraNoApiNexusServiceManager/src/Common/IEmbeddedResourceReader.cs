namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// Returns the resource contents as text; callers do any parsing themselves.
    /// </summary>
    public interface IEmbeddedResourceReader
    {
        /// <summary>
        /// Read the XML resource as a string
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        string ReadResource(string resourceName);
    }
}
