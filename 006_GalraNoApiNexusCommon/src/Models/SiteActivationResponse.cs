/*
 * An activation result that adds a client-name mismatch flag.
 */
using System;
using System.Linq;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class SiteActivationResponse : ActivationResult
	{
		public bool ClientNameMismatch { get; set; }

		/// <summary>
		/// Appends the mismatch line after the base text, which already ends with a newline.
		/// </summary>
		public override StringBuilder GenerateErrorMessage()
		{
			return base.GenerateErrorMessage().Append(String.Format("Site Activation Details:\nClient Name Mismatch: {0}", ClientNameMismatch));
		}
	}
}
