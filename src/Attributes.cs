/*
 * Marker attributes read by State through reflection: InjectState fields receive the State itself,
 * Inject members receive a registered object, SubInject members are resolved recursively, and
 * RegisterInState classes are registered by type.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectState : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class Inject : Attribute
    {
        public bool AllowNull;

        public Inject(bool allowNull = false)
        {
            AllowNull = allowNull;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SubInject : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterInState : Attribute { }
}
