using System;

namespace GalraNo.Api.Nexus.ServiceManager.Properties
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument, so code
    /// analysis tools treat its callers as change notifications. It has no run-time effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
