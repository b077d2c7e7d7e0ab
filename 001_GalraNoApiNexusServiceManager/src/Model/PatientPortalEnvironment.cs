using System.Collections.Generic;

namespace GalraNo.Api.Nexus.ServiceManager.Model
{
    /// <summary>
    /// A patient portal environment read from a section of the app.config Production or Testing
    /// group: Value is the section's element name, Urls its key/value entries (EhrUrl among them).
    /// Two instances with the same Value are equal, so one built from a stored name matches the
    /// listed entry.
    /// </summary>
    public class PatientPortalEnvironment
    {
        public PatientPortalEnvironment(string displayName, string value)
        {
            DisplayName = displayName;
            Value = value;
        }

        public string DisplayName { get; }

        public string Value { get; }

        public Dictionary<string, string> Urls { get; } = new Dictionary<string, string>();

        public override bool Equals(object obj) => obj is PatientPortalEnvironment other && other.Value == Value;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }
}
