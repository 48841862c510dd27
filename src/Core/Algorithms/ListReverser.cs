/*
 * Returns a new list with the links in reverse order and each link's endpoints swapped, leaving
 * the input list as it was.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class ListReverser
{
public static List<global::Algorithms.Link>ReverseCopy(IReadOnlyList<global::Algorithms.Link>links){List<global::Algorithms.Link>reversed=new(links.Count);for(int index=links.Count-1;index>=0;index--){reversed.Add(new global::Algorithms.Link(links[index].To,links[index].From));}return reversed;}}
}
