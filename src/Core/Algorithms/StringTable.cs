/*
 * Int-keyed text lookup that returns an empty string for a missing key instead of failing.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class StringTable
{
private readonly Dictionary<int,string>entries=new();
public void Set(int key,string text){entries[key]=text;}
public string Get(int key){return entries.TryGetValue(key,out string text)?text:string.Empty;}}
}
