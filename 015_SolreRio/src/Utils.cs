/*
 * Joins two path parts after trimming trailing directory separators from each.
 */
using System;
using System.IO;

namespace SolreRio
{
	public static class Utils
	{
		public static string CombinePath(string path1, string path2)
		{
			return Path.Combine(path1.TrimEnd(Path.DirectorySeparatorChar), path2.TrimEnd(Path.DirectorySeparatorChar));
		}
	}
}
