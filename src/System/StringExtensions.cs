using System.IO;

namespace System
{
	public static class StringExtensions
	{
		/// <summary>
		/// True when the string is null or empty.
		/// </summary>
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Creates the folder at this path when it is missing.
		/// </summary>
		public static void CreateIfNotExists(this string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}
	}
}
