using System.Collections;
using System.IO;
using System.Web;
using System.Xml;

namespace Selsania.Flux.Core.Services.Configuration
{
	/// <summary>
	/// A file of named string properties, one element per property under the root element,
	/// e.g. &lt;Config&gt;&lt;MainDSN&gt;...&lt;/MainDSN&gt;&lt;/Config&gt; (the PropertyBag format)
	/// </summary>
	public abstract class PropertyFile
	{
		private Hashtable _Properties = null;

		/// <summary>
		/// Defines the application relative (~/) path of the file
		/// </summary>
		protected abstract string FileName
		{
			get;
		}

		/// <summary>
		/// Gets the physical path of FileName
		/// </summary>
		protected string ResolveFileName
		{
			get
			{
				HttpContext Context = HttpContext.Current;
				if (Context != null) return Context.Server.MapPath(FileName);
				return Path.Combine(HttpRuntime.AppDomainAppPath, FileName.TrimStart('~', '/'));
			}
		}

		/// <summary>
		/// Gets or sets the loaded properties (key: element name, value: its text)
		/// </summary>
		protected Hashtable Properties
		{
			get
			{
				return _Properties;
			}
			set
			{
				_Properties = value;
			}
		}

		/// <summary>
		/// Reads the file into Properties
		/// </summary>
		protected virtual void LoadPropertyFile()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(ResolveFileName);

			Hashtable props = new Hashtable();
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				if (n is XmlElement) props[n.Name] = n.InnerText;
			}
			Properties = props;
		}

		/// <summary>
		/// Gets a property by key, loading the file on first use; "" when the key is missing
		/// </summary>
		public string this[string key]
		{
			get
			{
				if (Properties == null) LoadPropertyFile();
				object value = Properties[key];
				if (value == null) return "";
				return (string)value;
			}
		}
	}
}
