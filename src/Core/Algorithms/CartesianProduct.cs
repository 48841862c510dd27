/*
 * Lazily yields every combination that takes one element from each list, with the last list
 * varying fastest; each yielded array is a separate copy.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class CartesianProduct
{
/// <summary>
/// E.g. [[1,2],[3]] yields [1,3] then [2,3]; no lists yields one empty combination.
/// </summary>
public static IEnumerable<int[]>Enumerate(IReadOnlyList<IReadOnlyList<int>>input){if(input.Count==0){yield return Array.Empty<int>();yield break;}int[] indices=new int[input.Count];int[] current=new int[input.Count];while(true){for(int position=0;position<input.Count;position++){current[position]=input[position][indices[position]];}yield return(int[])current.Clone();int digit=input.Count-1;for(;digit>=0;digit--){indices[digit]++;if(indices[digit]<input[digit].Count){break;}indices[digit]=0;}if(digit<0){yield break;}}}}
}
