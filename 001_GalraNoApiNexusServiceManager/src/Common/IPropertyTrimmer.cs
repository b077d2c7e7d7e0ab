namespace GalraNo.Api.Nexus.ServiceManager.Common
{
    /// <summary>
    /// Interface used to trim and clean input for main app property
    /// </summary>
    public interface IPropertyTrimmer
    {
        /// <summary>
        /// Takes input and sanitizes input for App properties
        /// </summary>
        /// <param name="value">Input to trim on</param>
        /// <returns>sanitized output</returns>
        T Trimmer<T>(T value);
    }
}
