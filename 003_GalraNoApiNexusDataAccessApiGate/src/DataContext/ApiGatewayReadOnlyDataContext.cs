/*
 * Query-only wrapper around an ApiGatewayDataContext bound to the read-only connection name. Each
 * set is returned with AsNoTracking, so loaded entities are not tracked for SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using GalraNo.Api.Common.Configuration;
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext
{
	public class ApiGatewayReadOnlyDataContext : ReadOnlyDataContext
	{
		private readonly ApiGatewayDataContext _apiGatewayDataContext;

		public ApiGatewayReadOnlyDataContext(IDatabaseConnectionConfigManager configManager)
			: base(new ApiGatewayDataContext(configManager, ConfigConnectionNames.ApiGatewayReadOnlyConnection))
		{
			// Recovers the concrete context from the base field so the typed sets can be reached;
			// the cast holds because the base constructor was given exactly this type.
			_apiGatewayDataContext = (ApiGatewayDataContext)m_DbContext;
		}

		public IQueryable<Client> Clients
		{
			get { return _apiGatewayDataContext?.Clients?.AsNoTracking(); }
		}

		public IQueryable<MobileLicense> MobileLicenses
		{
			get { return _apiGatewayDataContext?.MobileLicenses?.AsNoTracking(); }
		}

		public IQueryable<Site> Sites
		{
			get { return _apiGatewayDataContext?.Sites?.AsNoTracking(); }
		}

		public IQueryable<MobileUser> MobileUsers
		{
			get { return _apiGatewayDataContext?.MobileUsers?.AsNoTracking(); }
		}

		public IQueryable<ConfigurationOptions> ConfigurationOptions
		{
			get { return _apiGatewayDataContext?.ConfigurationOptions?.AsNoTracking(); }
		}

		public IQueryable<AdminUser> Admins => _apiGatewayDataContext?.Admins?.AsNoTracking();

		/// <summary>
		/// Virtual, unlike the other sets, so a subclass can replace it.
		/// </summary>
		public virtual IQueryable<AutoUpgrade> AutoUpgrades => _apiGatewayDataContext?.AutoUpgrades?.AsNoTracking();
	}
}
