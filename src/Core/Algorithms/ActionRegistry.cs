/*
 * Holds one-shot callbacks per key: Publish removes the key first, then runs its callbacks in
 * order, so a callback that resubscribes to the same key waits for the next Publish.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class ActionRegistry
{
private readonly Dictionary<string,List<Action>>subscribers=new();
public void Subscribe(string key,Action action){if(!subscribers.TryGetValue(key,out List<Action>actions)){actions=new();subscribers[key]=actions;}actions.Add(action);}
public void Publish(string key){if(!subscribers.TryGetValue(key,out List<Action>actions)){return;}subscribers.Remove(key);foreach(Action action in actions){action();}}}
}
