using System;
using System.IO;
using System.Web;

namespace Selsania.Flux.Core.Services.FileSystem
{
	/// <summary>
	/// Provides checking and creation services for filesystem paths. Allows for checking paths
	/// without worrying about creation or incorrect reporting since the directory listing was incorrectly
	/// cached by the system
	/// </summary>
	public class PathCheckService
	{

		/// <summary>
		/// Converts the path into a valid filesystem path. .. and relative controls are followed.
		/// </summary>
		/// <param name="path">The filesystem path to convert</param>
		/// <returns>The proper local path for the hosting OS, independent of passed syntax</returns>
		protected string GetRealPath(string path)
		{
			// Only "~/" paths are mapped through the server, and that needs HttpContext.Current.
			// Other paths are used as given.
			if (path.StartsWith("~/"))
			{
                return Reformat(HttpContext.Current.Server.MapPath(path));
			}
            return Reformat(path);
		}

		/// <summary>
		/// Formats the supplied path string into a true filesystem path
		/// </summary>
		/// <param name="path">The path string</param>
		/// <returns>The formatted path</returns>
		protected string Reformat(string path)
		{
			string p = path.Replace('/', Path.DirectorySeparatorChar);
			// One trailing separator is dropped, so "c:/data/x/" becomes "c:\data\x" on Windows.
			// Without this, Split would add an empty last segment.
			if (p.EndsWith(Path.DirectorySeparatorChar.ToString())) p = p.Substring(0, p.Length - 1);
			return p;
		}

		/// <summary>
		/// Determines whether the specified path exists on the harddisk. A true value
		/// is only returned if the specified path exists from c:\whatever\, and will fail
		/// if the final path segment does not contain a folder
		/// </summary>
		/// <param name="path">The full path to check</param>
		/// <param name="bCreate">Whether to attempt to create the path is not found</param>
		/// <returns>True if the path exists, or could be created</returns>
		public bool PathExists(string path, bool bCreate)
		{
			string p = GetRealPath(path);

			// Break into path segments, and traverse each one
			string[] segments = p.Split(Path.DirectorySeparatorChar);
			// Prefixes are built and checked one at a time. For example, "c:\data\x" checks "c:\",
			// then "c:\data\", then "c:\data\x\".
			string checkPath = "";
			foreach (string seg in segments)
			{
				checkPath += seg + Path.DirectorySeparatorChar;

				// Checking stops at the first prefix that is missing or cannot be created.
				// Directories created before that point are left in place.
				if (!Directory.Exists(checkPath))
				{
					// Can't be found, see if we're supposed to create it
					if (bCreate)
					{
						// Do the work to attempt to create it
						try { Directory.CreateDirectory(checkPath); }
						catch { return false; }
					}
					else
					{
						// If we aren't set to create it, then automatically fail
						return false;
					}
				}
			}
			// This is reached only when every prefix existed or was created.
			return true;
		}

		/// <summary>
		/// Determines whether the specified path exists on the harddisk. Use this function
		/// when creation is not needed.
		/// </summary>
		/// <param name="path">The full path to check</param>
		/// <returns>True if the path exists, or could be created</returns>
		public bool PathExists(string path)
		{
			return PathExists(path, false);
		}

		/// <summary>
		/// Determines whether the specified path exists on the harddisk. Use this function
		/// when creation is required.
		/// </summary>
		/// <param name="path">The full path to check</param>
		/// <returns>True if the path exists, or could be created</returns>
		public bool PathCreate(string path)
		{
			return PathExists(path, true);
		}
	}
}
