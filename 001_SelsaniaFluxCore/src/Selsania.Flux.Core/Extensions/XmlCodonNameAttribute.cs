/*
 * Marks a class with a tag name, given through the constructor and readable or changeable through
 * Name.
 */
using System;

namespace Selsania.Flux.Core.Extensions
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class XmlCodonNameAttribute : Attribute
    {
        private string _TagName = "";
        
        public XmlCodonNameAttribute(string tagname)
        {
            _TagName = tagname;
        }

        public string Name { get { return _TagName; } set { _TagName = value; } }
    }
}
