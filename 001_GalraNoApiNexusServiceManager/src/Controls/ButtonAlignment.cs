namespace GalraNo.Api.Nexus.ServiceManager.Controls
{
    /// <summary>
    /// Sets which side of the dialog a button is placed on.
    /// </summary>
    public enum ButtonAlignment
    {
        Left = 0,
        Right = 1
    }
}
