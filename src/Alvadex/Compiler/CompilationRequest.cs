using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Alvadex.Compiler.Scope;
using Alvadex.Compiler.Udon;

namespace Alvadex.Compiler
{
	/// <summary>
	/// Self-contained input to compilation: the sources, the reference set, the preprocessor symbols
	/// and the options.
	/// </summary>
	public sealed class CompilationRequest
	{
		/// <summary>
		/// Unity's C# language version for VRChat world scripts: C# 9 semantics.
		/// </summary>
		public const LanguageVersion UnityLanguageVersion = LanguageVersion.CSharp9;

		public IReadOnlyList<SourceFile> Sources { get; }

		/// <summary>Paths of the reference assemblies, in input order.</summary>
		public IReadOnlyList<string> ReferencePaths { get; }

		public IReadOnlyList<string> PreprocessorSymbols { get; }

		public string AssemblyName { get; }

		/// <summary>Fully-qualified name of the root type, or null when none is given.</summary>
		public string RootTypeName { get; }

		public ExcludedSources Excluded { get; }

		public IExternRegistry ExternRegistry { get; }

		public LanguageVersion LanguageVersion { get; }

		/// <summary>Host-supplied event-id dictionary; may be null.</summary>
		public IReadOnlyDictionary<string, byte> EventIds { get; }

		/// <summary>
		/// Only sources and referencePaths are required. Each sequence is copied to an array here,
		/// so later changes by the caller do not reach the request.
		/// </summary>
		public CompilationRequest(
			IEnumerable<SourceFile> sources,
			IEnumerable<string> referencePaths,
			IEnumerable<string> preprocessorSymbols = null,
			string assemblyName = "AlvadexProgram",
			string rootTypeName = null,
			ExcludedSources excluded = null,
			IExternRegistry externRegistry = null,
			LanguageVersion languageVersion = UnityLanguageVersion,
			IReadOnlyDictionary<string, byte> eventIds = null)
		{
			if (sources == null) throw new ArgumentNullException("sources");
			if (referencePaths == null) throw new ArgumentNullException("referencePaths");
			Sources = sources.ToArray();
			ReferencePaths = referencePaths.ToArray();
			// A null symbol list becomes empty, and a null exclusion set becomes
			// ExcludedSources.None. The extern registry and event ids stay null when not given.
			PreprocessorSymbols = (preprocessorSymbols ?? Enumerable.Empty<string>()).ToArray();
			AssemblyName = assemblyName;
			RootTypeName = rootTypeName;
			Excluded = excluded ?? ExcludedSources.None;
			ExternRegistry = externRegistry;
			LanguageVersion = languageVersion;
			EventIds = eventIds;
		}
	}
}
