/*
 * ANDs each child's flag into its parent's, treating a missing child flag as false and a missing
 * parent flag as true, and visits children in ascending id order.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class FlagPropagation
{
public static Dictionary<int,bool>PropagateFlags(IReadOnlyDictionary<int,int>parents,IReadOnlyDictionary<int,bool>flags){Dictionary<int,bool>result=new(flags);List<int>children=new(parents.Keys);children.Sort();foreach(int child in children){if(parents.TryGetValue(child,out int parent)){bool childFlag=result.TryGetValue(child,out bool flag)&&flag;bool parentFlag;result[parent]=(result.TryGetValue(parent,out parentFlag)?parentFlag:true)&&childFlag;}}return result;}}
}
