/*
 * Exposes two settable lists of process components, one for installing and one for uninstalling;
 * each List keeps the order its steps were added in.
 */
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using System.Collections.Generic;

namespace GalraNo.Api.Nexus.Common.Installation
{
	public interface IInstallStepsOrder
	{
		List<IProcessComponent> OrderedInstallList { get; set; }
		List<IProcessComponent> OrderedUninstallList { get; set; }
	}
}
