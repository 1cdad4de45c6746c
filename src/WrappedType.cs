/*
 * Makes a System.Type persistable by saving its full name before save and looking it up again
 * after load, first in the assembly that holds ParseHelper and then in every loaded assembly.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class WrappedType : IBeforeSave, IAfterLoad
    {
        [Save]
        private string _typeName;

        public Type Type { get; private set; }

        public WrappedType() { }
        public WrappedType(Type type)
        {
            Type = type;
        }

        public void OnBeforeSave()
        {
            _typeName = Type == null ? string.Empty : Type.FullName;
        }

        /// <summary>
        /// An empty saved name leaves Type null, and a name found in no assembly also yields null.
        /// </summary>
        public void OnAfterLoad()
        {
            if (!string.IsNullOrEmpty(_typeName))
                Type = typeof(ParseHelper).Assembly.GetType(_typeName) ?? FindType(_typeName);
        }

        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
} 
