using System;

namespace TordaNia
{
    /// <summary>
    /// Marks an application database sync class; Description is the name shown to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseSyncAttribute : Attribute
    {
        public DatabaseSyncAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        public Type DeclaringType { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }

    /// <summary>
    /// Marks a form that can show a cubie's properties; Description is the name shown to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CubiePropertiesViewerAttribute : Attribute
    {
        public CubiePropertiesViewerAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        public Type DeclaringType { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
