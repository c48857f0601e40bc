using System.IO;

namespace Garletor.Tools.Common
{
	/// <summary>
	/// A file system path.
	/// </summary>
	public class PathString
	{
		private readonly string path;

		/// <summary>
		/// Wraps the given path.
		/// </summary>
		public PathString(string path)
		{
			this.path=path;
		}

		/// <summary>
		/// True when the path is rooted, not relative to the current folder.
		/// </summary>
		public bool IsAbsolute => Path.IsPathRooted(path);

		/// <summary>
		/// Joins two paths: the second is taken within the first.
		/// </summary>
		public static PathString operator /(PathString left, PathString right)
		{
			return new PathString(Path.Combine(left.path, right.path));
		}

		/// <summary>
		/// The path as text.
		/// </summary>
		public override string ToString()
		{
			return path;
		}
	}
}
