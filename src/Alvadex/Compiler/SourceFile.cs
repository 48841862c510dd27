/*
 * Holds one compilation input as an immutable path and text pair, and the constructor rejects null
 * for either.
 */
using System;

namespace Alvadex.Compiler
{
	/// <summary>Input to compilation.</summary>
	public sealed class SourceFile
	{
		private readonly string _path;
		private readonly string _text;

		public string Path => _path;
		public string Text => _text;

		public SourceFile(string path, string text)
		{
			_path = path ?? throw new ArgumentNullException("path");
			_text = text ?? throw new ArgumentNullException("text");
		}
	}
}
