/*
 * Pairs a key with an index; Resolve passes only the index to the log's GetLatest.
 */
using System;
namespace Core.Algorithms
{
internal struct LabelledIndex<T>
{
public T Key;
public int Index;
public LabelledIndex(T key,int index){Key=key;Index=index;}
public string Resolve(global::Algorithms2.TextLog log){return log.GetLatest(Index);}}
}
