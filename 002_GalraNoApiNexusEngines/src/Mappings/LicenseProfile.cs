/*
 * Maps the license model to and from the mobile license entity, in both directions.
 */
using AutoMapper;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.Engines.Mappings
{
    public class LicenseProfile : Profile
    {
        public LicenseProfile()
        {
            // Only Key needs explicit setup here, since its entity name differs; other same-named
            // members pair by convention.
            CreateMap<LicenseModel, MobileLicense>()
                .ForMember(a => a.LicenseKey, a => a.MapFrom(b => b.Key));
                
            CreateMap<MobileLicense, LicenseModel>()
                .ForMember(a => a.Key, a => a.MapFrom(b => b.LicenseKey));
        }
    }
}
