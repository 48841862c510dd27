using System.Collections.Generic;

namespace App.Analysis
{
	/// <summary>
	/// A span from Root to Target plus an ordered list of member ids.
	/// </summary>
	internal sealed class Cluster
	{
		public Cluster(int root, int target, List<int> members) { this.Root = root; this.Target = target; this.Members = members; }
		public int Root { get; }
		public int Target { get; }
		public IEnumerable<int> Members { get; }
	}
}
