/*
 * Builds a dotted OID string from an Oid model. It writes the root, then version, vendor id,
 * environment, site id, model id, external system id, role and actor, with enums as integers. A
 * practice id is added only for the DocumentSource actor.
 */
using System.Text;
using GalraNo.Api.Nexus.ServiceManager.Model;

namespace GalraNo.Api.Nexus.ServiceManager.Engine
{
    public class OidBuilderEngine : IOidBuilderEngine
    {
        public string GenerateOid(Oid oid)
        {
            // The model counts as empty only when Root is null, Version is 0 and VendorId is null
            // all at once. Setting any one of them lets it through.
            if (IsEmpty(oid))
                throw new System.Exception("Please fill all fields.");
            return ComposeOid(oid);
        }

        private static string ComposeOid(Oid oid)
        {
            StringBuilder builder = new StringBuilder(oid.Root);
            builder.AppendFormat(".{0}", oid.Version);
            builder.AppendFormat(".{0}", oid.VendorId);
            builder.AppendFormat(".{0}", (int)oid.Environment);
            builder.AppendFormat(".{0}", oid.SiteId);
            builder.AppendFormat(".{0}", oid.ModelId);
            builder.AppendFormat(".{0}", oid.ExternalSystemId);
            builder.AppendFormat(".{0}", (int)oid.Role);
            builder.AppendFormat(".{0}", (int)oid.Actor);
            // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
            switch (oid.Actor)
            {
                case ActorEnum.DocumentSource:
                    // Leading zeros are dropped, so a practice id of 000452 is appended as .452.
                    builder.AppendFormat(".{0}", oid.PracticeId.TrimStart('0'));
                    break;
            }
            return builder.ToString();
        }

        public static bool IsEmpty(Oid model)
        {

            return (model.Root == null && model.Version == 0 && model.VendorId == null);
        }
    }
}
