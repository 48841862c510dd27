/*
 * Union-find over ints that creates items on first lookup; Find compresses paths toward the root,
 * and Union places the first root under the second.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class DisjointSet
{
private readonly Dictionary<int,int>parents=new();
private int Find(int item){if(!parents.TryGetValue(item,out int parent)){parents[item]=item;return item;}if(parent==item){return item;}int root=Find(parent);parents[item]=root;return root;}
public void Union(int first,int second){int firstRoot=Find(first);int secondRoot=Find(second);if(firstRoot!=secondRoot){parents[firstRoot]=secondRoot;}}
public bool Connected(int first,int second){return Find(first)==Find(second);}
public int GetRoot(int item){return Find(item);}}
}
