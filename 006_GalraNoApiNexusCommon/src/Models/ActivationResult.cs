/*
 * Holds the outcome of an activation call, with an error-text builder that derived responses
 * extend.
 */
using System;
using System.Text;

namespace GalraNo.Api.Nexus.Common.Models
{
	public class ActivationResult
	{
		public bool IsSuccessful { get; set; }
		public string Message { get; set; }
		public string ReasonPhrase { get; set; }

		/// <summary>
		/// Returns a StringBuilder so subclasses can append their own details after the trailing
		/// newline.
		/// </summary>
		public virtual StringBuilder GenerateErrorMessage()
		{
			// A blank or whitespace message becomes a placeholder, and a null ReasonPhrase formats
			// as empty text.
			var messageText = (String.IsNullOrWhiteSpace(Message) ? "No message was returned." : Message);

			return new StringBuilder(String.Format("There was an error during site activation.\nWas Successful: {0},\nMessage: {1},\nReason Phrase: {2}\n", IsSuccessful, messageText, ReasonPhrase));
		}
	}
}
