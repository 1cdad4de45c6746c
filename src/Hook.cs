/*
 * Attribute that marks a method as a mod hook and records which ModHookType it handles.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Method)]
    public class Hook : Attribute
    {
        public ModHookType HookType;

        public Hook(ModHookType hookType)
        {
            HookType = hookType;
        }
    }
}
