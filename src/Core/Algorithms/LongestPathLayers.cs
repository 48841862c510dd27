/*
 * Gives each node the length of the longest predecessor chain above it, repeating passes until
 * nothing changes; e.g. a→b→c gives 0,1,2.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class LongestPathLayers
{
public static Dictionary<int,int>ComputeLayers(IReadOnlyList<int>nodes,System.Func<int,IReadOnlyList<int>>getPredecessors){Dictionary<int,int>layers=new();bool changed=true;foreach(int node in nodes){layers[node]=0;}while(changed){changed=false;foreach(int node in nodes){int layer=0;foreach(int predecessor in getPredecessors(node)){layer=System.Math.Max(layer,layers[predecessor]+1);}if(layer!=layers[node]){layers[node]=layer;changed=true;}}}return layers;}}
}
