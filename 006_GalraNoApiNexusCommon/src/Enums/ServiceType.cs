namespace GalraNo.Api.Nexus.Common.Enums
{
    /// <summary>
    /// The component a progress report or an install step belongs to.
    /// </summary>
    public enum ServiceType
    {
        Api,
        EnterpriseApiWorker,
        FhirUpdateService,
        IdentityProvider,
        PLSR,
        PatientAccess,
        RelayClient,
        RosettaService,
        ServiceManager,
        SuiteManager,
        UpdateServices,
        UpdateServicesMonitor
    }
}
