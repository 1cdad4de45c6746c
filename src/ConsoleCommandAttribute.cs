/*
 * Class-level attribute that attaches one or more command names to a class; Names returns the
 * array that was given to the constructor.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConsoleCommandAttribute : Attribute
    {
        public ConsoleCommandAttribute(params string[] _Names)
        {
            this.names = _Names;
        }

        public string[] Names
        {
            get
            {
                return this.names;
            }
        }

        private string[] names;
    }
}
