/*
 * Picks which header format AuthorizationSchema.Create builds; Undefined is rejected.
 */
namespace GalraNo.Api.Common.Authentication
{
    public enum AuthorizationHeaderSchema
    {
        Undefined,
        GalranoAmbApiV2,
        GalranoCldApiV2,
        GalranoCldNativeApiV2,
        NgDeveloper
    }
}
