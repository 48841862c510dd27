/*
 * Runs registered checks in order and stops at the first that returns false, reporting its name;
 * when all pass, it reports an empty name.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class CheckRegistry
{
private readonly List<(string Name,Func<bool>Check)>checks=new();
public void Register(string name,Func<bool>check){checks.Add((name,check));}
public bool RunChecks(out string failedCheck){foreach((string Name,Func<bool>Check)entry in checks){if(!entry.Check()){failedCheck=entry.Name;return false;}}failedCheck=string.Empty;return true;}}
}
