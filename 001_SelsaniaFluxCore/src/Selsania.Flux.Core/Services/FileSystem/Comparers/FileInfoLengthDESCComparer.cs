/*
 * Orders FileInfo objects by size, largest first. Null entries sort after every non-null one, and
 * files of equal length compare as equal.
 */
using System.IO;
using System.Collections.Generic;

namespace Selsania.Flux.Core.Services.FileSystem.Comparers
{
    public class FileInfoLengthDESCComparer : IComparer<FileInfo>
    {
        #region IComparer<FileInfo> Members

        public int Compare(FileInfo x, FileInfo y)
        {
            if (x == null && y == null)

                return 0;

            if (x == null && y != null)

                return 1;

            if (x != null && y == null)

                return -1;

            if (x.Length == y.Length)

                return 0;

            if (x.Length > y.Length)

                return -1;

            if (x.Length < y.Length)

                return 1;

            return 0;

        }

        #endregion
    }
}
