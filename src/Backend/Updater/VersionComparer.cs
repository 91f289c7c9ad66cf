/*
 * Compares dotted version strings part by part. Parts that both parse as integers compare
 * numerically, and any other pair compares ordinally as strings. When all shared parts match, the
 * version with more parts is greater, unless forceAllParts is false, which makes them equal. A
 * null version throws from the private constructor.
 */
using System;

namespace Sydenor.Backend.Updater
{
	public class VersionComparer : IComparable<VersionComparer>, IEquatable<VersionComparer>
	{
		private VersionComparer(string version)
		{
			Version = version ?? throw new ArgumentNullException(nameof(version), "Version can not be null");
		}

		private string Version { get; }

		public static int Compare(string version1, string version2, bool forceAllParts = true)
		{
			return new VersionComparer(version1).CompareTo(new VersionComparer(version2), forceAllParts);
		}

		private static string NullToEmpty(string s)
		{
			return string.IsNullOrEmpty(s) ? "" : s;
		}

		public int CompareTo(VersionComparer other)
		{
			return CompareTo(other, true);
		}

		private int CompareTo(VersionComparer other, bool forceAllParts)
		{
			if (other == null) {
				throw new ArgumentNullException(nameof(other), "Other version can not be null");
			}

			// Identical strings return 0 without being split.
			if (Equals(other)) {
				return 0;
			}

			var @this = NullToEmpty(Version).Split('.');
			var that = NullToEmpty(other.Version).Split('.');
			var length = Math.Min(@this.Length, that.Length);
			for (var i = 0; i < length; ++i) {
				var part = ComparePart(@this[i], that[i]);
				if (part != 0) {
					return part;
				}
			}

			if (!forceAllParts) {
				return 0;
			}

			// e.g. "2.1" against "2.1.0" gives -1 here, but 0 when forceAllParts is false.
			return @this.Length.CompareTo(that.Length);
		}

		/// <summary>
		/// Exact string equality only, so "1.0" and "1.00" are not Equals, although CompareTo
		/// returns 0 for them.
		/// </summary>
		public bool Equals(VersionComparer other)
		{
			if (other == null) {
				return false;
			}

			if (ReferenceEquals(this, other)) {
				return true;
			}

			return string.Equals(Version, other.Version);
		}

		private static int ComparePart(string thisPart, string otherPart)
		{
			// e.g. "10" against "9" gives 1, while "10a" against "9a" falls back to ordinal order
			// and gives a negative result, since '1' < '9'.
			if (int.TryParse(thisPart, out var thisNum) && int.TryParse(otherPart, out var otherNum)) {
				return thisNum.CompareTo(otherNum);
			}

			return string.Compare(thisPart, otherPart, StringComparison.Ordinal);
		}
	}
}
