/*
 * Attribute that holds one alias string, set only through its constructor and allowed once per
 * class, property or field.
 */
using System;

namespace BrateNia
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class AliasAttribute : Attribute
    {
        private readonly string _aka;

        public string Alias {get { return _aka; } }

        public AliasAttribute(string aka)
        {
            _aka = aka;
        }
    }
}
