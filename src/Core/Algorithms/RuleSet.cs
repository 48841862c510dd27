/*
 * Tries the rules in insertion order and applies the evaluator of the first rule whose predicate
 * matches; with no match it returns false and a default result.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class RuleSet<TInput,TResult>
{
private readonly List<(Func<TInput,bool>Predicate,Func<TInput,TResult>Evaluator)>rules=new();
public void AddRule(Func<TInput,bool>predicate,Func<TInput,TResult>evaluator){rules.Add((predicate,evaluator));}
public bool TryApply(TInput input,out TResult result){foreach((Func<TInput,bool>Predicate,Func<TInput,TResult>Evaluator)rule in rules){if(rule.Predicate(input)){result=rule.Evaluator(input);return true;}}result=default;return false;}}
}
