/*
 * Sorts a list of FileInfo entries in place by name, length or extension, choosing a comparer from
 * the expression and the direction, and returns the same list instance it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selsania.Flux.Core.Data;
using Selsania.Flux.Core.Services.FileSystem.Comparers;

namespace Selsania.Flux.Core.Services.FileSystem
{
    public class FileSortService
    {
        /// <summary>
        /// Sorts the data.
        /// </summary>
        /// <param name="input">The data.</param>
        /// <param name="Expression">The expression.</param>
        /// <param name="Direction">The direction.</param>
        /// <returns></returns>
        public List<FileInfo> SortData(List<FileInfo> input, string Expression, DataSortDirection Direction)
        {
            // The expression is upper-cased before matching, so "name", "Name" and "NAME" all pick
            // the same branch; a null expression throws here.
            switch (Expression.ToUpper())
            {
                case "NAME":
                    if (Direction == DataSortDirection.ASCENDING)
                    {
                        // List.Sort is unstable, so files that compare equal may end up in a
                        // different relative order after sorting.
                        input.Sort(new FileInfoNameASCComparer());
                    }
                    if (Direction == DataSortDirection.DESCENDING)
                    {
                        input.Sort(new FileInfoNameDESCComparer());
                    }
                    break;
                case "LENGTH":
                    if (Direction == DataSortDirection.ASCENDING)
                    {
                        input.Sort(new FileInfoLengthASCComparer());
                    }
                    if (Direction == DataSortDirection.DESCENDING)
                    {
                        input.Sort(new FileInfoLengthDESCComparer());
                    }
                    break;
                case "EXTENSION":
                    if (Direction == DataSortDirection.ASCENDING)
                    {
                        input.Sort(new FileInfoExtensionASCComparer());
                    }
                    if (Direction == DataSortDirection.DESCENDING)
                    {
                        input.Sort(new FileInfoExtensionDESCComparer());
                    }
                    break;

            }
            // Any other expression, or a direction that is neither ascending nor descending,
            // reaches here without sorting, so the caller gets the input order back.
            return input;
        }
    }
}
