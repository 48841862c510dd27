/*
 * Records one owner per id; TryAdd refuses ids already taken, and RemoveIfMatches frees an id only
 * when the given owner holds it.
 */
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class ReservationTable
{
private readonly Dictionary<int,string>owners=new();
public bool TryAdd(int id,string owner){if(owners.ContainsKey(id)){return false;}owners[id]=owner;return true;}
public void RemoveIfMatches(int id,string owner){if(owners.TryGetValue(id,out string current)&&current==owner){owners.Remove(id);}}
public bool Contains(int id){return owners.ContainsKey(id);}}
}
