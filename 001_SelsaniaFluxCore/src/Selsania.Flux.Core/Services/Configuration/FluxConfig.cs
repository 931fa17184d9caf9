namespace Selsania.Flux.Core.Services.Configuration
{
	/// <summary>
	/// Specific Settings file for Flux configuration
	/// </summary>
	public class FluxConfig : BaseCachedConfigurationFile
	{
		#region Protected
		/// <summary>
		/// Our HttpRuntime cache key
		/// </summary>
		protected override string CacheKey
		{
			get
			{
				// Every FluxConfig instance reads and fills this single cache entry.
				return "Flux.CONFIG";
			}
		}

		/// <summary>
		/// Our HttpRuntime cache timeout
		/// </summary>
		protected override int CacheTimeHours
		{
			get
			{
				// The settings are reread from disk at most 24 hours after loading, or sooner if
				// the file changes.
				return 24;		// Check at least once a day
			}
		}

		/// <summary>
		/// The configuration file name path
		/// </summary>
		protected override string FileName
		{
			get
			{
				// An app-relative path. It is also the file the cache entry depends on.
				return "~/Settings/Flux.Config";
			}
		}
		#endregion

        #region Statics
        /// <summary>
        /// Only the exact, case-sensitive value "WINDOWS" selects Windows mode. Any other value, or
        /// a missing key, gives FORMS.
        /// </summary>
        public static Systems.Security.FluxAuthenticationMode Authentication
        {
            get
            {
                string mode = Key("Authentication");
                if (mode == "WINDOWS") return Systems.Security.FluxAuthenticationMode.WINDOWS;
                return Systems.Security.FluxAuthenticationMode.FORMS;
            }
        }

        /// <summary>
        /// Gets the server/master DSN key
        /// </summary>
        public static string ServerDSN
        {
            get
            {
                // This value and the ones below are returned exactly as stored in the file.
                // Nothing is defaulted or checked here.
                return Key("ServerDSN");
            }
        }

        /// <summary>
        /// Gets the primary DSN key
        /// </summary>
        public static string MainDSN
        {
            get
            {
                return Key("MainDSN");
            }
        }

        /// <summary>
        /// Gets the server used for out-going Mail operations
        /// </summary>
        public static string MailServer
        {
            get
            {
                return Key("MailServer");
            }
        }

        /// <summary>
        /// Gets the username for mail authentication
        /// </summary>
        public static string MailUsername
        {
            get
            {
                return Key("MailUsername");
            }
        }

        /// <summary>
        /// Gets the password for mail authentication
        /// </summary>
        public static string MailPassword
        {
            get
            {
                return Key("MailPassword");
            }
        }

        /// <summary>
        /// Gets the main email account that should be used as the provider for all automailed
        /// and outbound system messages
        /// </summary>
        public static string SystemEmail
        {
            get
            {
                return Key("SystemEmail");
            }
        }


        /// <summary>
        /// Gets the flux client name
        /// </summary>
        public static string ClientName
        {
            get
            {
                return Key("ClientName");
            }
        }


        /// <summary>
        /// Gets whether the InProc.Scheduler should schedule jobs
        /// </summary>
        public static bool EnableInProcSchedule
        {
            get
            {
                // Only the lowercase string "true" enables scheduling. "True", "1" or a missing
                // key all mean false.
                return Key("EnableInProcSchedule") == "true";
            }
        }
        #endregion

        #region Instance Members

        /// <summary>
        /// Gets a configuration setting by key, uses the default collection
        /// </summary>
        /// <param name="key">The key to get</param>
        /// <returns></returns>
        public static string Key(string key)
        {
            // Each lookup, including every static property above, builds a new FluxConfig. The
            // settings themselves come from the shared cache entry while it lives.
            FluxConfig c = new FluxConfig();
            return c[key];
        }
        #endregion
    }
}
