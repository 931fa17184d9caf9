/*
 * Lists files that match one or more semicolon-separated wildcard masks, in a single directory or
 * recursively, and returns full paths or FileInfo objects. The web-path variants map a virtual
 * path through HttpContext.Current before delegating, so they need a live request. Every public
 * method goes through SearchDirectory, which appends to a caller-supplied StringCollection and
 * skips paths already in it, so a file matched by two masks appears once.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Collections.Generic;
using System.Web;

namespace Selsania.Flux.Core.Services.FileSystem
{
	public class FileScanService
	{
        public List<FileInfo> GetFilesInPath(string Path, string FileMask)
        {
            List<FileInfo> returnvalue = new List<FileInfo>();

            StringCollection files = new StringCollection();
            SearchDirectory(Path, FileMask, files, false);
            foreach (string file in files)
            {
                returnvalue.Add(new FileInfo(file));
            }
            return returnvalue;
        }

        public List<FileInfo> GetFilesInWebPath(string Path, string FileMask)
        {
            return GetFilesInPath(HttpContext.Current.Server.MapPath(Path), FileMask);
        }

        public StringCollection SearchFilesInPath(string Path, string FileMask, bool IncludeSubDirs)
        {
            StringCollection col = new StringCollection();
            SearchDirectory(Path, FileMask, col, IncludeSubDirs);
            return col;
        }

        public StringCollection SearchFilesInWebPath(string WebPath, string FileMask, bool IncludeSubDirs)
        {
            return SearchFilesInPath(HttpContext.Current.Server.MapPath(WebPath), FileMask, IncludeSubDirs);
        }


        

        private void SearchDirectory(string Path, string FileMask, StringCollection Files, bool IncludeSubDirs) 
        {
            // A missing directory adds nothing rather than throwing, and this also applies to each
            // subdirectory reached by recursion.
            if(!Directory.Exists(Path)) return;

            // add support for semicolon seperated filemasks..
            string[] defs = FileMask.Split(';');
            // loop and process..
            foreach (string maskitem in defs)
            {
                // Skips empty entries, such as the one a trailing semicolon leaves in "*.jpg;".
                if (maskitem == "") continue;
                string[] added = Directory.GetFiles(Path, maskitem);
                foreach (string file in added)
                    if(!Files.Contains(file)) Files.Add(file);

                if (IncludeSubDirs)
                {
                    string[] dirs = Directory.GetDirectories(Path);
                    // Only the current mask is passed down, so with "*.a;*.b" the subtree is
                    // walked once per mask, and the Contains check drops repeats.
                    foreach (string dir in dirs)
                        SearchDirectory(dir, maskitem, Files, IncludeSubDirs);
                }
            }
            
        }
	}
}
