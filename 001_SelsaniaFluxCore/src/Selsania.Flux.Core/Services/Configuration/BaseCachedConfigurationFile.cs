using System;
using System.Web;
using System.Web.Caching;

namespace Selsania.Flux.Core.Services.Configuration
{
	/// <summary>
	/// A base configuration file implementation that caches PropertyFile.Properties in the native HttpRuntime
	/// cache. This cache lasts a maximum of CacheTimeHours hours, but is purged should the original file be
	/// modified.
	/// </summary>
	public class BaseCachedConfigurationFile : PropertyFile
	{
		#region Protected Members

		/// <summary>
		/// Defines the relative time that the cache item will stay on the HttpRuntime server as a maximum (if the file
		/// is not updated, also used to detect file changes)
		/// </summary>
		protected virtual int CacheTimeHours
		{
			// This getter and the two below throw, so a subclass must override all three before
			// loading works.
			get
			{
				throw new Exception("Inherit the CacheTimeHours GET Accessor");
			}
		}

		/// <summary>
		/// Defines the HttpRuntime cache key name
		/// </summary>
		protected virtual string CacheKey
		{
			get
			{
				throw new Exception("Inherit the CacheKey GET Accessor");
			}
		}

		/// <summary>
		/// Defines the configuration file name path
		/// </summary>
		protected override string FileName
		{
			get
			{
				throw new Exception("Inherit the FileName GET Accessor");
			}
		}

		/// <summary>
		/// Overridden from PropertyFile.LoadPropertyFile, caches the file for the defined period, or until the file is updated
		/// </summary>
		protected override void LoadPropertyFile()
        {
            // Loading throws when no HttpContext.Current exists, so this class cannot be used
            // outside a request.
            HttpContext Context = HttpContext.Current;
			if (Context != null)
			{
				// See if we need to use a cached version
				object cachedProperties = Context.Cache[CacheKey];
				if (cachedProperties == null)
				{
					// On a miss, base.LoadPropertyFile must fill Properties before the same table
					// is stored in the cache below.
					base.LoadPropertyFile();
					
					// Add an entry for the config data itself
					CacheDependency cd = new CacheDependency(ResolveFileName);
					// This is an absolute expiry: with CacheTimeHours 24, the entry drops a day
					// after loading. The file dependency drops it earlier if the file changes.
					DateTime dt = DateTime.Now.AddHours(CacheTimeHours);
					// Cache.Add does not replace an existing entry. When two requests miss at
					// once, the entry stored first is the one that stays. The cache holds the
					// Properties table itself, so every reader shares one instance.
					Context.Cache.Add(CacheKey, Properties, cd, dt, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
				}
				else
				{
					// Load the properties from the cache
					Properties = (System.Collections.Hashtable)cachedProperties;
				}
			}
			else
			{
				// Invalid context here
                throw new Exception("BaseCachedConfigurationFile can only be used when a System.Web.HttpContext.Current is available");
			}
		}

		#endregion
	}
}
