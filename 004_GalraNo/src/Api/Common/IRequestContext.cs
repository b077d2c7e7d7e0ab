namespace GalraNo.Api.Common
{
    /// <summary>
    /// Interface for passing request and authentication/authorization information to other API components.
    /// </summary>
    public interface IRequestContext
    {
        /// <summary>
        /// The ID for this request.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Contains authorization info.
        /// </summary>
        IAuthContext AuthContext { get; set; }
    }
}
