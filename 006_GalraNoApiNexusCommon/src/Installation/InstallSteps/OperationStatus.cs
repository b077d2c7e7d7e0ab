namespace GalraNo.Api.Nexus.Common.Installation.InstallSteps
{
    /// <summary>
    /// Success is 0, so a new DeploymentProcessState reports success.
    /// </summary>
    public enum OperationStatus
    {
        Success = 0,
        Failure,
        AlreadyInstalled,
        AlreadyUninstalled
    }
}
