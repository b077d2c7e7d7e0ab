/*
 * Wraps any DbContext so callers get only no-tracking queries through Set, and disposing the
 * wrapper disposes the wrapped context.
 */
using Microsoft.EntityFrameworkCore;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.DataContext
{
	public class ReadOnlyDataContext : IDisposable
	{
		protected readonly DbContext m_DbContext;

		public ReadOnlyDataContext(DbContext dbContext)
		{
			m_DbContext = dbContext;
		}

		public IQueryable<TEntity> Set<TEntity>() where TEntity : class
		{
			return m_DbContext.Set<TEntity>().AsNoTracking();
		}

		public void Dispose()
		{
			m_DbContext.Dispose();
		}
	}
}
