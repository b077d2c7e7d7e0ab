/*
 * Adds login-id filters over UserDto queries rather than over the table model. WithLoginId keeps
 * one login id, WithLoginIds keeps any login id in the list, and an empty list keeps none.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.Api.Nexus.ServiceManager.Data.Dto;
using GalraNo.Api.Nexus.ServiceManager.Data.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine.Extensions
{
    public static class UserMasterEntryExtensions
    {
        public static IQueryable<UserDto> WithLoginId(this IQueryable<UserDto> query, string loginId) =>
            query.Where(_ => string.Equals(_.LoginId, loginId));

        public static IQueryable<UserDto> WithLoginIds(this IQueryable<UserDto> query, List<string> loginIds) => query.Where(_ => loginIds.Contains(_.LoginId));
    }
}
