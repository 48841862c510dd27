/*
 * Shortens a dotted name with three or more segments to initials plus its last segment, e.g.
 * System.Collections.Generic becomes S.C.Generic; empty segments keep only their dot.
 */
using System;
using System.Text;
namespace Core.Algorithms
{
internal static class NameAbbreviator
{
public static string Abbreviate(string name){if(string.IsNullOrEmpty(name)){return string.Empty;}string[]parts=name.Split('.');if(parts.Length<=2){return name;}StringBuilder builder=new();for(int index=0;index<parts.Length-1;index++){if(parts[index].Length>0){builder.Append(parts[index][0]);}builder.Append('.');}builder.Append(parts[parts.Length-1]);return builder.ToString();}}
}
