/*
 * Joins URL segments with a single slash between them and turns backslashes into slashes; the
 * params overload folds the segments in from left to right.
 */
namespace GalraNo.Api.Common.Utils 
{
	using System;

	public static class UrlUtility
	{
		private const char PathDelimiter = '/';

		public static string Combine(string path, string relative)
		{
			if (relative == null)
				relative = string.Empty;

			if (path == null) 
				path = string.Empty;

			if (relative.Length == 0 && path.Length == 0) 
				return string.Empty;

			// When either side is empty the other comes back unchanged, backslashes included.
			if (relative.Length == 0) 
				return path;

			if (path.Length == 0) 
				return relative;

			path = path.Replace('\\', PathDelimiter);
			relative = relative.Replace('\\', PathDelimiter);

			// Example: api/ and /v1 are trimmed and give api/v1; a\b and c give a/b/c.
			return path.TrimEnd(PathDelimiter) + PathDelimiter + relative.TrimStart(PathDelimiter);
		}
		
		public static string Combine(string path, params string[] relativePaths)
		{
			string resultPath = path ?? string.Empty;

			if (relativePaths == null)
				return resultPath;

			foreach (string relative in relativePaths)
				resultPath = UrlUtility.Combine(resultPath, relative);

			return resultPath;
		}
	}
}
