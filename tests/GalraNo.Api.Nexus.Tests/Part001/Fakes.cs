using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GalraNo.Api.Nexus.Tests.Part001
{
    /// <summary>
    /// A stand-in for an interface whose real class needs SQL Server, the registry or another
    /// Windows facility: members named in the setup answer with their function, the rest forward
    /// to an optional real object or return the type's default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Dictionary<string, Func<object[], object>> _members;
        private object _inner;

        public static T Of(object inner = null, params (string Name, Func<object[], object> Answer)[] members)
        {
            var proxy = Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)proxy;
            fake._inner = inner;
            fake._members = members.ToDictionary(m => m.Name, m => m.Answer);
            return proxy;
        }

        public static T Of(params (string Name, Func<object[], object> Answer)[] members) => Of(null, members);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
            if (_members.TryGetValue(name, out var answer))
                return answer(args);
            if (_inner != null)
            {
                try
                {
                    return method.Invoke(_inner, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}

namespace GalraNo.Api.Nexus.Tests.Part001
{
    using GalraNo.Api.Nexus.ServiceManager.Common;
    using GalraNo.Api.Nexus.ServiceManager.Engine;
    using GalraNo.Api.Nexus.ServiceManager.Helpers;
    using GalraNo.Api.Nexus.ServiceManager.IoC;
    using GalraNo.Api.Nexus.ServiceManager.Repository;
    using GalraNo.Api.Nexus.ServiceManager.Settings;
    using StructureMap;

    public static class FakeEhr
    {
        /// <summary>
        /// 001's DatabaseEngine as the program builds it, over an EHR database given by the
        /// repository's answers and the chosen database's settings.
        /// </summary>
        public static DatabaseEngine Over(params (string Name, Func<object[], object> Answer)[] repositoryMembers)
        {
            var repository = Fake<IInstallerRepository>.Of(repositoryMembers);
            var setting = new ApiDatabase { ServerName = "SQL01", LicensedServerName = "SQL01", Database = "EHR", UserName = "apiuser" };
            return new DatabaseEngine(null, new VolatileCache(), Fake<ISettingsFactory>.Of(("GetOrCreateSetting", _ => setting)),
                new Container(c => c.For<IInstallerRepository>().Use(() => repository)), null, new SiteIdProvider(), null, Fake<ILogger>.Of());
        }
    }
}
