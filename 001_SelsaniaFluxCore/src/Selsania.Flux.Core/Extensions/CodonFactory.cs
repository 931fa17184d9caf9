/*
 * Scans every DLL in the web application's bin folder for concrete AbstractCodon subclasses. It
 * registers a CodonBuilder for each one in a hashtable keyed by the builder's TagName. Later it
 * turns an XML element into a codon by looking up the element's name there. ImportNamespaces must
 * run before CreateCodon, otherwise every lookup fails.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using Selsania.Flux.Core.Services.FileSystem;

using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Extensions
{
	public class CodonFactory
	{

		public Hashtable codonHashtable = new Hashtable();


		public void ImportNamespaces() 
		{
			FileScanService scanservice = new FileScanService();
			System.Collections.Specialized.StringCollection files = scanservice.SearchFilesInWebPath("~/bin/", "*.dll", false);

			foreach(string file in files)
			{
				ImportCodons(file);
			}

		}

		private void ImportCodons(string DLLFile)
		{
			Assembly ass = Assembly.LoadFrom(DLLFile);

			if (ass == null) throw new Exception("Couldn't load assembly " + DLLFile + " to scan for codons");

			Type[] types = ass.GetTypes();

			foreach(Type type in types)
			{
				if ((!type.IsAbstract) && (type.IsSubclassOf(typeof(AbstractCodon))))
				{
					CodonBuilder builder = new CodonBuilder(type.AssemblyQualifiedName);
					InsertCodonBuilder(builder);
				}
			}
		}

		private void InsertCodonBuilder(CodonBuilder builder)
		{
			// A later type with the same TagName replaces the earlier builder.
			codonHashtable[builder.TagName] = builder;
		}

		public Selsania.Flux.Core.Extensions.Codons.ICodon CreateCodon(XmlNode tagnode)
		{
			ICodon codon = null;

			// The element's Name must match a registered TagName exactly; unknown names and
			// builders that return null both throw.
			CodonBuilder builder = codonHashtable[tagnode.Name] as CodonBuilder;
			if (builder != null)
			{
				//create a Codon object.
				codon = builder.BuildCodon();
				if (codon != null) return codon;

				throw new Exception("Tag " + tagnode.Name + " has an associated codon, but BuildCodon() failed on it");
			}

			throw new Exception("Tag " + tagnode.Name + " does not have an associated codon");
				
		}

	}
}
