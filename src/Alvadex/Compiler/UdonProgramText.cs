/*
 * Holds a compiled program as immutable data: assembly text, heap size, initial heap values keyed
 * by string, entry point names, sync mode and serialized field layouts. The constructor stores its
 * arguments as given, except that a null layout map becomes a new empty dictionary.
 */
using System.Collections.Generic;
using Alvadex.Compiler.Udon;

namespace Alvadex.Compiler
{
	/// <summary>The compiled program in its text interchange form.</summary>
	public sealed class UdonProgramText
	{
		public const uint LiveHeapCeiling = 1048576;

		public const uint PruneThreshold = 512;

		public string Assembly { get; }
		public uint HeapSize { get; }
		public IReadOnlyDictionary<string, object> InitialHeap { get; }
		public IReadOnlyList<string> EntryPoints { get; }
		public string SyncMode { get; }

		/// <summary>Layouts for serialized fields; empty when none.</summary>
		public IReadOnlyDictionary<string, LayoutMember> SerializedLayouts { get; }

		public UdonProgramText(
			string assembly,
			uint heapSize,
			IReadOnlyDictionary<string, object> initialHeap,
			IReadOnlyList<string> entryPoints,
			string syncMode = "None",
			IReadOnlyDictionary<string, LayoutMember> serializedLayouts = null)
		{
			Assembly = assembly;
			HeapSize = heapSize;
			InitialHeap = initialHeap;
			SyncMode = syncMode;
			EntryPoints = entryPoints;
			SerializedLayouts = serializedLayouts ?? new Dictionary<string, LayoutMember>();
		}
	}
}
