using System.Reflection;
using System.Security;
using System.Windows.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Helpers;

/// <summary>
/// Sets a SecureString password into a PasswordBox control without converting it to a plain string.
/// </summary>
public class PasswordBoxHelper
{
    /// <summary>
    /// Sets the secure password into passwordBox.
    /// </summary>
    /// <param name="passwordBox">The password box.</param>
    /// <param name="password">The password.</param>
    [SecurityCritical]
    public static void SetSecurePassword(PasswordBox passwordBox, SecureString password)
    {
        // PasswordBox exposes no public setter for a SecureString, so the non-public method is
        // invoked by reflection; if it is absent, the null-conditional makes the call do nothing.
        typeof(PasswordBox).GetMethod("SetSecurePassword", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(passwordBox, new object[] { password });
    }
}
