using System;
using System.Collections.Generic;
using System.IO;

namespace Selsania.Flux.Core.Services.FileSystem.Comparers
{
	/// <summary>
	/// A comparer for sorting file infos by Extension in DESC order
	/// </summary>
	public class FileInfoExtensionDESCComparer : IComparer<FileInfo>
	{
		#region IComparer<FileInfo> Members

		/// <summary>
		/// Compares two FileInfo objects together based on file extension, in reverse order
		/// </summary>
		/// <param name="x">FileInfo object x</param>
		/// <param name="y">FileInfo object y</param>
		/// <returns>The reversed results of comparing their Extension fields</returns>
		public int Compare(FileInfo x, FileInfo y)
		{
			if (x == null && y == null) return 0;
			if (x == null) return 1;
			if (y == null) return -1;
			return String.Compare(y.Extension,x.Extension,true);
		}

		#endregion
	}
}
