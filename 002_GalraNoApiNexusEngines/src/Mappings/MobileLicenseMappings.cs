/*
 * Gives AutoMapper two-way conversions between the mobile license model and the mobile license
 * entity. Each map names all eight members it lists, so key, client, license, site, server and
 * database details, plus activation and expiration times, carry across in either direction.
 */
using AutoMapper;
using GalraNo.Api.Nexus.ApiGateway.Models;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.Engines.Mappings
{
    public class MobileLicenseMappings : Profile
    {
        public MobileLicenseMappings()
        {
            // Every listed pair has the same name on both sides, so these lines match what
            // AutoMapper's name convention would already do; members not listed still map by name.
            CreateMap<MobileLicenseModel, MobileLicense>()
                .ForMember(a => a.LicenseKey, a => a.MapFrom(b => b.LicenseKey))
                .ForMember(a => a.ClientId, a => a.MapFrom(b => b.ClientId))
                .ForMember(a => a.DatabaseName, a => a.MapFrom(b => b.DatabaseName))
                .ForMember(a => a.LicenseId, a => a.MapFrom(b => b.LicenseId))
                .ForMember(a => a.SiteId, a => a.MapFrom(b => b.SiteId))
                .ForMember(a => a.ServerName, a => a.MapFrom(b => b.ServerName))
                .ForMember(a => a.ActivationDatetime, a => a.MapFrom(b => b.ActivationDatetime))
                .ForMember(a => a.ExpirationDatetime, a => a.MapFrom(b => b.ExpirationDatetime));

            // This reverse map is declared separately because CreateMap configures only one
            // direction.
            CreateMap<MobileLicense, MobileLicenseModel>()
                .ForMember(a => a.LicenseKey, a => a.MapFrom(b => b.LicenseKey))
                .ForMember(a => a.ClientId, a => a.MapFrom(b => b.ClientId))
                .ForMember(a => a.DatabaseName, a => a.MapFrom(b => b.DatabaseName))
                .ForMember(a => a.LicenseId, a => a.MapFrom(b => b.LicenseId))
                .ForMember(a => a.SiteId, a => a.MapFrom(b => b.SiteId))
                .ForMember(a => a.ServerName, a => a.MapFrom(b => b.ServerName))
                .ForMember(a => a.ActivationDatetime, a => a.MapFrom(b => b.ActivationDatetime))
                .ForMember(a => a.ExpirationDatetime, a => a.MapFrom(b => b.ExpirationDatetime));
        }
    }
}
