/*
 * Produces a ProcessComponent for use in the installation steps.
 */
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;

namespace GalraNo.Api.Nexus.Common.Factories
{
  public interface IProcessComponentFactory
  {
    ProcessComponent GenerateProcessComponent();
  }
}
