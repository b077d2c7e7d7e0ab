/*
 * Names three database connections, read-only, writable and routing, as static strings that
 * callers share.
 */
namespace GalraNo.Api.Nexus.DataAccess.ApiGateway
{
    public class ConfigConnectionNames
    {
        public static readonly string ApiGatewayReadOnlyConnection = "GalraNoApi_ReadOnly";
        public static readonly string ApiGatewayWriteableConnection = "GalraNoApi_Writable";
        public static readonly string ApiRoutingConnection = "ApiGatewayRouting";
    }
}
