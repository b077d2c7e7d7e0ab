/*
 * Gateway context bound to the writable connection name, with normal tracking and SaveChanges from
 * the base context.
 */
using GalraNo.Api.Common.Configuration;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext
{
	public class ApiGatewayWritableDataContext : ApiGatewayDataContext
	{
		public ApiGatewayWritableDataContext(IDatabaseConnectionConfigManager configManager)
			: base(configManager, ConfigConnectionNames.ApiGatewayWriteableConnection) { }
	}
}
