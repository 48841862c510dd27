using System;
using System.Collections.Generic;
using System.Linq;
using Alvadex.Compiler.Diagnostics;

namespace Alvadex.Compiler
{
	/// <summary>The compiler's output: the program, if any, and the diagnostics.</summary>
	public sealed class CompilationResult
	{
		public UdonProgramText Program { get; }

		public IReadOnlyList<Diagnostic> Diagnostics { get; }

		/// <summary>Source paths reached by the build; empty on a refused build.</summary>
		public IReadOnlyList<string> ReachedSources { get; }

		/// <summary>
		/// Success depends only on Program, so Compiled with a null program also reads as a
		/// failure.
		/// </summary>
		public bool Success => Program != null;

		/// <summary>
		/// This constructor is private, so results come only from Compiled or Refused.
		/// ReachedSources is never null.
		/// </summary>
		CompilationResult(UdonProgramText program, IReadOnlyList<Diagnostic> diagnostics, IReadOnlyList<string> reachedSources)
		{
			Program = program;
			Diagnostics = diagnostics;
			ReachedSources = reachedSources;
		}

		public static CompilationResult Compiled(
			UdonProgramText program,
			IReadOnlyList<Diagnostic> diagnostics,
			IReadOnlyList<string> reachedSources = null)
		{
			return new CompilationResult(program, diagnostics, reachedSources ?? Array.Empty<string>());
		}

		public static CompilationResult Refused(IReadOnlyList<Diagnostic> diagnostics)
		{
			return new CompilationResult(null, diagnostics, Array.Empty<string>());
		}

		/// <summary>The Error-severity subset of the diagnostics.</summary>
		public IEnumerable<Diagnostic> Errors => Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error);
	}
}
