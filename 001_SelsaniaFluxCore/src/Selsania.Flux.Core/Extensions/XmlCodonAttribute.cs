using System;

namespace Selsania.Flux.Core.Extensions
{
    /// <summary>
    /// Marks a private codon field that AddinTree fills from the xml attribute of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class XmlCodonAttribute : Attribute
    {
        private string _Name = "";
        private bool _IsRequired = false;

        /// <summary>
        /// name is the xml attribute that is read. Set IsRequired to true to make CreateCodon throw
        /// when the attribute is absent.
        /// </summary>
        public XmlCodonAttribute(string name)
        {
            _Name = name;
        }

        public string Name { get { return _Name; } }

        public bool IsRequired { get { return _IsRequired; } set { _IsRequired = value; } }
    }
}
