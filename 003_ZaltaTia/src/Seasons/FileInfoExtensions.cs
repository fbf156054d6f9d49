/*
 * Reads or writes a whole file in one call through the static File methods, using the FileInfo's
 * full path.
 */
using System.IO;

namespace ZaltaTia.Seasons
{
	public static class FileInfoExtensions
	{
		public static string readAllText(this FileInfo _file)
		{
			// FullName is absolute, so the current directory never affects which file is used.
			return File.ReadAllText(_file.FullName);
		}

		public static byte[] readAllBytes(this FileInfo _file)
		{
			return File.ReadAllBytes(_file.FullName);
		}

		public static void writeAllText(this FileInfo _file, string _content)
		{
			File.WriteAllText(_file.FullName, _content);
		}

		public static void writeAllBytes(this FileInfo _file, byte[] _content)
		{
			File.WriteAllBytes(_file.FullName, _content);
		}
	}
}
