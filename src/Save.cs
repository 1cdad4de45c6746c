/*
 * Marker attribute for fields and properties; it carries no data.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class Save : Attribute
    {
    }
}
