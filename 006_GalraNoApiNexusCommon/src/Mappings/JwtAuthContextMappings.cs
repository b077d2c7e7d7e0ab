using AutoMapper;

namespace GalraNo.Api.Nexus.Common.Mappings
{
    /// <summary>
    /// AutoMapper profile that maps GalraNoUser onto JwtAuthContext by matching member names.
    /// </summary>
    public class JwtAuthContextMappings : Profile
    {
        public JwtAuthContextMappings()
        {
            CreateMap<GalraNoUser, JwtAuthContext>();
        }
    }
}
