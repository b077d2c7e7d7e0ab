/*
 * Converts sites between the API model SiteModel and the data-access entity Site in both
 * directions, as an AutoMapper profile whose constructor registers both maps. Each of the nine
 * listed members is copied straight across from the member of the same name, with no renaming or
 * computed values.
 */
using AutoMapper;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.Engines.Mappings;

public class SiteMappings : Profile
{
    /// <summary>
    /// AutoMapper registers the maps when it builds its configuration from this profile, so both
    /// CreateMap calls must stay in the constructor.
    /// </summary>
    public SiteMappings()
    {
        // Members not listed here still map by AutoMapper's same-name convention; a new property
        // named differently on either side needs its own ForMember.
        CreateMap<SiteModel, Site>()
            .ForMember(a => a.ClientId, 
                b => b.MapFrom(c => c.ClientId))
            .ForMember(a => a.CreateTimestamp, 
                b => b.MapFrom(c => c.CreateTimestamp))
            .ForMember(a => a.DatabaseName, 
                b => b.MapFrom(c => c.DatabaseName))
            .ForMember(a => a.Description, 
                b => b.MapFrom(c => c.Description))
            .ForMember(a => a.Enabled, 
                b => b.MapFrom(c => c.Enabled))
            .ForMember(a => a.ModifyTimestamp, 
                b => b.MapFrom(c => c.ModifyTimestamp))
            .ForMember(a => a.ServerName, 
                b => b.MapFrom(c => c.ServerName))
            .ForMember(a => a.SiteId, 
                b => b.MapFrom(c => c.SiteId))
            .ForMember(a => a.ActiveRelayClient, 
                b => b.MapFrom(c => c.ActiveRelayClient));
        
        // Mirrors the map above; keep both member lists in step when a field changes, so reads and
        // writes carry the same fields.
        CreateMap<Site, SiteModel>()
            .ForMember(a => a.ClientId, 
                b => b.MapFrom(c => c.ClientId))
            .ForMember(a => a.CreateTimestamp, 
                b => b.MapFrom(c => c.CreateTimestamp))
            .ForMember(a => a.DatabaseName, 
                b => b.MapFrom(c => c.DatabaseName))
            .ForMember(a => a.Description, 
                b => b.MapFrom(c => c.Description))
            .ForMember(a => a.Enabled, 
                b => b.MapFrom(c => c.Enabled))
            .ForMember(a => a.ModifyTimestamp, 
                b => b.MapFrom(c => c.ModifyTimestamp))
            .ForMember(a => a.ServerName, 
                b => b.MapFrom(c => c.ServerName))
            .ForMember(a => a.SiteId, 
                b => b.MapFrom(c => c.SiteId))
            .ForMember(a => a.ActiveRelayClient, 
                b => b.MapFrom(c => c.ActiveRelayClient));
    }
}
