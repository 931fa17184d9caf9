/*
 * Orders files by name, Z to A, ignoring case, with null entries placed last.
 */
using System.IO;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Services.FileSystem.Comparers
{
    public class FileInfoNameDESCComparer : IComparer<FileInfo>
    {
        #region IComparer<FileInfo> Members

        public int Compare(FileInfo x, FileInfo y)
        {
            if (x == null && y == null)
                return 0;

            // A null sorts after a real file.
            if (x == null && y != null)
                return 1;

            if (x != null && y == null)
                return -1;

            // The arguments are swapped to reverse the order; "b.txt" comes before "A.txt".
            return string.Compare(y.Name, x.Name, true);
        }

        #endregion
    }
}
