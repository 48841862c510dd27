/*
 * Returns the text after the last forward slash or backslash; null input gives an empty string.
 */
using System;
namespace Core.Algorithms
{
internal static class PathUtil
{
public static string GetFileName(string path){if(string.IsNullOrEmpty(path)){return path ?? string.Empty;}int separator=Math.Max(path.LastIndexOf('/'),path.LastIndexOf('\\'));return separator>=0?path.Substring(separator+1):path;}}
}
