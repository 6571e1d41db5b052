/*
 * Declares attribute classes that tag balance property classes and members for the
 * balance-property parser. Each one stores its constructor arguments in read-only properties. The
 * two subclasses of BalancePropertyAttribute pass the key to the base constructor and also set its
 * ParseType.
 */
using System;

namespace TCG
{
    /// <summary>
    /// Used as supporting attribute for BalancePropertyAttribute.
    /// In case, multiple property classes share the same key and the base class does not provide
    /// the parse type as constructor argument, this attribute can be added when defining
    /// the other property classes as extension classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BalancePropertyClassExtensionAttribute : Attribute
    {
        /// <summary>
        /// A class can carry several of these (AllowMultiple), one for each extended type, and
        /// subclasses don't inherit them.
        /// </summary>
        public BalancePropertyClassExtensionAttribute(Type extendedPropertyClassType)
        {
            ExtendedPropertyClassType = extendedPropertyClassType;
        }

        public Type ExtendedPropertyClassType { get; private set; }
    }

    /// <summary>
    /// A class annotated using this attribute will not be linked to any property block during the parsing
    /// of balance properties. Instead, a separate dictionary will contain key-value-pairs of the given key
    /// and the element of the given type as value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class BalanceHiddenPropertyAttribute : BalancePropertyAttribute
    {
        public BalanceHiddenPropertyAttribute(string key, Type parseType) : base(key)
        {
            ParseType = parseType;
        }
    }

    [AttributeUsage(
        AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class BalanceDistributedPropertyAttribute : BalancePropertyAttribute
    {
        /// <summary>
        /// Besides key and parse type, this records the file name and how many properties go into
        /// each file. Both are stored as given, with no check for an empty name or a zero or
        /// negative count.
        /// </summary>
        public BalanceDistributedPropertyAttribute(string key, Type parseType, string distributedFileName,
            int distributedPropsPerFile) : base(key)
        {
            ParseType = parseType;
            DistributedFileName = distributedFileName;
            DistributedPropsPerFile = distributedPropsPerFile;
        }

        public string DistributedFileName { get; private set; }
        public int DistributedPropsPerFile { get; private set; }
    }

    /// <summary>
    /// Marks a property class with the block of balance properties it reads. A class may read
    /// several blocks (e.g. the AI settings of each battle tutorial).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class BalancePropertyClassAttribute : Attribute
    {
        /// <summary>
        /// isExactKey is false when the key only names a family of blocks (the checkpoints are
        /// read from the blocks campaign_T_C).
        /// </summary>
        public BalancePropertyClassAttribute(string key, bool isExactKey)
        {
            Key = key;
            IsExactKey = isExactKey;
        }

        public string Key { get; private set; }
        public bool IsExactKey { get; private set; }
    }

    /// <summary>
    /// Marks a member that is read from the balance property with the given key, relative to the
    /// block of its class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class BalancePropertyAttribute : Attribute
    {
        public BalancePropertyAttribute(string key)
        {
            Key = key;
            RequiredKey = true;
        }

        public string Key { get; private set; }
        public Type ParseType { get; set; }
        public bool RequiredKey { get; set; }
    }
}
