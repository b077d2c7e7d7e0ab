using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.Api.Nexus.Common.CustomAttributes
{
    /// <summary>
    /// If the value is not the default value of the type, then Valid.
    /// <br/>
    /// The default type is always Valid.
    /// </summary>
    public class NotDefaultAttribute : ValidationAttribute
    {
        public const string DEFAULT_ERROR_MESSAGE = "The {0} field must not have the default value";

        public NotDefaultAttribute()
            : base(DEFAULT_ERROR_MESSAGE)
        {
        }

        /// <summary>
        /// Null and any reference value pass. A value type fails when it equals its default: 0,
        /// false, Guid.Empty, DateTime.MinValue. A nullable holding 0 arrives boxed as the
        /// underlying type, so it fails too.
        /// </summary>
        public override bool IsValid(object value)
        {
            if (value == null)
                return true;

            Type type = value.GetType();

            //for value types (int, double, decimal, date, etc)
            if (type.IsValueType)
            {
                object defaultValue = Activator.CreateInstance(type);
                if (value.Equals(defaultValue))
                    return false;
            }

            return true;
        }
    }
}
