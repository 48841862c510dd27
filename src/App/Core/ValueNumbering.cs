/*
 * Keeps a stack of scopes that map value keys to numbers. All numbers come from one counter shared
 * with Fresh, so every number issued is distinct.
 */
using System.Collections.Generic;

namespace App.Core;

internal sealed class ValueNumbering
{
    private readonly List<Dictionary<ValueKey, int>> _scopes = new();
    private int _next;

    public int ScopeDepth => _scopes.Count;

    public int IssuedCount => _next;

    public void PushScope()
    {
        _scopes.Add(new Dictionary<ValueKey, int>());
    }

    public void PopScope()
    {
        if (_scopes.Count > 0)
        {
            _scopes.RemoveAt(_scopes.Count - 1);
        }
    }

    /// <summary>
    /// Searches from the innermost scope outward and gives -1 on a miss.
    /// </summary>
    public bool TryFind(ValueKey key, out int number)
    {
        for (int index = _scopes.Count - 1; index >= 0; index--)
        {
            if (_scopes[index].TryGetValue(key, out number))
            {
                return true;
            }
        }

        number = -1;
        return false;
    }

    /// <summary>
    /// Adds the key to the innermost scope, pushing a scope first if none exists.
    /// </summary>
    public int Assign(ValueKey key)
    {
        int number = _next++;
        if (_scopes.Count == 0)
        {
            PushScope();
        }

        _scopes[_scopes.Count - 1][key] = number;
        return number;
    }

    /// <summary>
    /// Issues a number with no key, so TryFind can never return it.
    /// </summary>
    public int Fresh()
    {
        return _next++;
    }
}
