/*
 * Holds a request's Id and auth context; Logger stamps Id on entries.
 */
namespace GalraNo.Api.Common
{
	public class RequestContext : IRequestContext
    {
        public string Id { get; set; }
        public IAuthContext AuthContext { get; set; }
    }
}
