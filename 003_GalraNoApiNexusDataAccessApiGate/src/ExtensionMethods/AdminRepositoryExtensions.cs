/*
 * Adds filters over AdminUser queries: one by numeric user id, and one that matches a user name
 * against the Email column without regard to case.
 */
using GalraNo.Api.Nexus.DataAccess.ApiGateway.Entity;
using System.Linq;

namespace GalraNo.Api.Nexus.DataAccess.ApiGateway.ExtensionMethods;

public static class AdminRepositoryExtensions
{
    public static IQueryable<AdminUser> WithUserId(this IQueryable<AdminUser> query, int userId)
    {
        return query.Where(a => a.UserId == userId);
    }

    public static IQueryable<AdminUser> WithUserName(this IQueryable<AdminUser> query, string userName)
    {
        // Both sides are lowercased, so "ABC" matches a stored "abc".
        return query.Where(a => a.Email.ToLower() == userName.ToLower());
    }


}
