using System;

namespace Synovia.MaintenanceTool.Annotations
{
    public enum AssertionConditionType
    {
        /// Indicates that the marked parameter should be evaluated to true
        IS_TRUE = 0,
        /// Indicates that the marked parameter should be evaluated to false
        IS_FALSE = 1,
        /// Indicates that the marked parameter should be evaluated to null value
        IS_NULL = 2,
        /// Indicates that the marked parameter should be evaluated to not null value
        IS_NOT_NULL = 3,
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent includes the ModifyExistingContent bit, so testing for that bit also
        /// matches UpdatedContent.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature, giving
        /// the value 7.
        /// </summary>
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
        /// <summary>
        /// WithMembers is Itself plus Members, giving the value 3.
        /// </summary>
        WithMembers = Itself | Members
    }
}
