/*
 * Sets up AutoMapper conversions in both directions between the API-side client model and the
 * stored client entity, so code holding either one can get the other through the mapper.
 */
using AutoMapper;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.Engines.Mappings
{
    public class ClientMappings : Profile
    {
        public ClientMappings()
        {
            // CreateMap only works one way, so the reverse map below is declared separately; all
            // four members share names on both sides.
            CreateMap<ClientModel, Client>()
                .ForMember(a => a.ClientId, a => a.MapFrom(b => b.ClientId))
                .ForMember(a => a.CompanyName, a => a.MapFrom(b => b.CompanyName))
                .ForMember(a => a.CompanyNumber, a => a.MapFrom(b => b.CompanyNumber))
                .ForMember(a => a.Enabled, a => a.MapFrom(b => b.Enabled));

            CreateMap<Client, ClientModel>()
                .ForMember(a => a.ClientId, a => a.MapFrom(b => b.ClientId))
                .ForMember(a => a.CompanyName, a => a.MapFrom(b => b.CompanyName))
                .ForMember(a => a.CompanyNumber, a => a.MapFrom(b => b.CompanyNumber))
                .ForMember(a => a.Enabled, a => a.MapFrom(b => b.Enabled));
        }
    }
}
