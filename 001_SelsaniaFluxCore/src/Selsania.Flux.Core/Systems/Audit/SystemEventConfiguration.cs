/*
 * Holds five process-wide logging switches backed by the /Events/Logging branch of the absolute
 * Flux registry root. Each property loads all switches on first access. Each setter loads before
 * changing one switch, so the following Save, which rewrites all five keys, does not overwrite
 * stored values with the field defaults.
 */
using Selsania.Flux.Core.Systems.Registry;
using Selsania.Flux.Core.Data;

namespace Selsania.Flux.Core.Systems.Audit
{
	public class SystemEventConfiguration
	{

		private static bool Loaded = false;

		private static bool _LogTrace = false;
		private static bool _LogInformation = false;
		private static bool _LogImportant = false;
		private static bool _LogCritical = true;
		private static bool _LogError = true;

		public static bool LogTrace  { get { if (!Loaded) Load(); return _LogTrace; } set { if (!Loaded) Load(); _LogTrace = value; Save(); } }
		public static bool LogInformation  { get { if (!Loaded) Load(); return _LogInformation; } set { if (!Loaded) Load(); _LogInformation = value; Save(); } }
		public static bool LogImportant  { get { if (!Loaded) Load(); return _LogImportant; } set { if (!Loaded) Load(); _LogImportant = value; Save(); } }
		public static bool LogCritical  { get { if (!Loaded) Load(); return _LogCritical; } set { if (!Loaded) Load(); _LogCritical = value; Save(); } }
		public static bool LogError { get { if (!Loaded) Load(); return _LogError; } set { if (!Loaded) Load(); _LogError = value; Save(); } }

		private static void Load()
		{
			try 
			{
				FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, @"/Events/Logging");

				_LogTrace = reg.GetKey("LogTrace", false);
				// These registry defaults, not the field initialisers, apply once a load succeeds;
				// the initialisers only hold until then.
				_LogInformation = reg.GetKey("LogInformation", true);
				_LogImportant = reg.GetKey("LogImportant", true);
				_LogCritical = reg.GetKey("LogCritical", true);
				_LogError = reg.GetKey("LogError", true);

				// Set last so a failed read leaves Loaded false and the next access retries; the
				// exception is discarded.
				Loaded = true;
			} catch {}
		}

		private static void Save()
		{
			FluxRegistry reg = new FluxRegistry(FluxRegistryRoot.ABSOLUTEROOT, @"/Events/Logging");

			reg.SetKey("LogTrace", _LogTrace);
			reg.SetKey("LogInformation", _LogInformation);
			reg.SetKey("LogImportant", _LogImportant);
			reg.SetKey("LogCritical", _LogCritical);
			reg.SetKey("LogError", _LogError);
		}
	}
}
