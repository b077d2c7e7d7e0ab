/*
 * Contract with one parameterless call that updates the SmartStyle URL.
 */
namespace GalraNo.Api.Nexus.Common.Manager
{
	public interface ISmartStyleUrlManager
	{
		void UpdateSmartStyleUrl();
	}
}
