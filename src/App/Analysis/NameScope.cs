/*
 * Holds a dotted name as path segments plus a final name, and hands out names not yet in a
 * caller-owned set by adding numeric suffixes.
 */
using System.Collections.Generic;

namespace App.Analysis
{
	internal struct QualifiedName
	{
		public IReadOnlyList<string> Segments;
		public string Name;
		public QualifiedName(IReadOnlyList<string> segments, string name)
		{
			// A null segment list becomes empty, so ToString and SegmentCount need no null check.
			this.Segments = (segments ?? System.Array.Empty<string>());
			this.Name = name;
		}
		public override string ToString()
		{
			if(this.Segments.Count == 0)
			{
				return this.Name;
			}
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			foreach(string segment in this.Segments)
			{
				builder.Append(segment).Append('.');
			}
			builder.Append(this.Name);
			return builder.ToString();
		}
		public QualifiedName WithName(string name)
		{
			return new QualifiedName(this.Segments, name);
		}
		public int SegmentCount()
		{
			return this.Segments.Count;
		}
	}

	internal static class NameUniquifier
	{
		// returns the name to emit.
		public static string Uniquify(System.Collections.Generic.HashSet<string> taken, string name)
		{
			if(taken.Add(name))
			{
				return name;
			}
			// Suffixes start at _0: if "x" and "x_0" are taken, "x" yields "x_1". Each name
			// returned is also added to taken.
			int counter = 0;
			string candidate;
			do
			{
				candidate = name + "_" + (counter++).ToString();
			}
			while(!taken.Add(candidate));
			return candidate;
		}
	}
}
