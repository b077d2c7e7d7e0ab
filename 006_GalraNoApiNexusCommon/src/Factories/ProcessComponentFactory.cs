/*
 * Creates a ProcessComponent with the shared progress reporter and logger, and sets its Components
 * to the install step order's OrderedInstallList. Each call builds a new ProcessComponent around
 * whatever list that property returns at that moment.
 */
using System;
using GalraNo.Api.Common.Logger;
using GalraNo.Api.Nexus.Common.Installation;
using GalraNo.Api.Nexus.Common.Installation.InstallSteps;
using GalraNo.Api.Nexus.Common.Models;

namespace GalraNo.Api.Nexus.Common.Factories
{
  public class ProcessComponentFactory: IProcessComponentFactory
  {
    private readonly IInstallStepsOrder _installStepsOrder;
    private readonly IProgress<ProgressReporting> _progress;
    private readonly ILogger _logger;

    public ProcessComponentFactory(IInstallStepsOrder installStepsOrder, IProgress<ProgressReporting> progress, ILogger logger)
    {
      _installStepsOrder = installStepsOrder;
      _progress = progress;
      _logger = logger;
    }
    public ProcessComponent GenerateProcessComponent()
    {
      return new ProcessComponent(_progress, _logger) {Components = _installStepsOrder.OrderedInstallList};
    }
  }
}
