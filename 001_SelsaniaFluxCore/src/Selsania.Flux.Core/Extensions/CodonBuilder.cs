/*
 * Maps a codon class, given as a type name string, to the XML tag name declared by its
 * XmlCodonName attribute, and creates instances of it on demand. The constructor checks the type
 * and reads the tag once. BuildCodon resolves the type again on each call and invokes its
 * parameterless constructor.
 */
using System;
using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Extensions
{
    public class CodonBuilder
    {
        private string _ClassName = "";
        private string _TagName = "";

        public CodonBuilder(string ClassName)
        {
            _ClassName = ClassName;

            // Unless the name is assembly-qualified, Type.GetType searches only the calling
            // assembly and the core library. A null result stops construction with an exception.
            Type t = Type.GetType(_ClassName);

            if (t == null)
                throw new Exception("Codon Builder initialisation for " +
                    ClassName + " failed as it could not get the type.");
            
            XmlCodonNameAttribute attrib = (XmlCodonNameAttribute)Attribute.GetCustomAttribute(t, typeof(XmlCodonNameAttribute));
            
            if (attrib == null)
                throw new Exception("Codon class " + _ClassName + " does not have an XmlCodonName attribute specifeid.");
            
            _TagName = attrib.Name;
        }

        public string TagName
        {
            get { return _TagName; }
        }

        public string ClassName
        {
            get { return _ClassName; }
        }

        public ICodon BuildCodon()
        {
            ICodon codon = null;

            // Any failure gives null rather than an exception. For example, a class without a
            // parameterless constructor makes GetConstructor return null, so Invoke throws.
            try
            {
                Type t = Type.GetType(ClassName);
                object o = t.GetConstructor(new Type[] { }).Invoke(new object[] { });

                if (o != null)
                {
                    if (o is ICodon)
                        codon = (ICodon)o;
                }
            }
            catch
            {
                codon = null;
            }

            return codon;
        }

    }
}
