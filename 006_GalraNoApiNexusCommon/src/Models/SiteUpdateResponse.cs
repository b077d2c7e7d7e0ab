/*
 * An update result that adds a global-pool flag, which its error text appends after the base
 * message lines.
 */
using System.Linq;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class SiteUpdateResponse : ActivationResult
	{
		public bool HasGlobalPool { get; set; }

		public override StringBuilder GenerateErrorMessage()
		{
			return base.GenerateErrorMessage().Append($"Site Update Details:\nHas Global Pool: {HasGlobalPool}");
		}
	}
}
