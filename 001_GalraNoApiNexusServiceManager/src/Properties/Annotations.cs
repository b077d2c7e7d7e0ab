namespace GalraNo.Api.Nexus.ServiceManager.Properties
{
    using System;

    /// <summary>Defines the condition type of assertion</summary>
    public enum AssertionConditionType
    {
        /// <summary>True</summary>
        IS_TRUE = 0,
        /// <summary>False</summary>
        IS_FALSE = 1,
        /// <summary>NULL Value</summary>
        IS_NULL = 2,
        /// <summary>Not-NULL Value</summary>
        IS_NOT_NULL = 3,
    }

    /// <summary>Type of accessibility to a collection</summary>
    [System.Flags]
    public enum CollectionAccessType
    {
        /// <summary>No Access</summary>
        None = 0,
        /// <summary>Read Access</summary>
        Read = 1,
        /// <summary>Modify existing content</summary>
        ModifyExistingContent = 2,
        /// <summary>Modify or update existing content (read and modify)</summary>
        UpdatedContent = 6,
    }

    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = 3,
    }
}
