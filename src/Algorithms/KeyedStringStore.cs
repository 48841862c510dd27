using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Keyed string store — a key may only be registered again with the same string.
    /// </summary>
    internal sealed class KeyedStringStore
    {
        private readonly Dictionary<int, string> _seen = new Dictionary<int, string>();
        public bool TryRegister(int pathHash, string fileName)
        {
            // The same name may be registered again; a different name is rejected and the stored
            // one stays.
            if (_seen.TryGetValue(pathHash, out string existing) && existing != fileName)
                return false;
            _seen[pathHash] = fileName;
            return true;
        }
        public void Unregister(int pathHash) { _seen.Remove(pathHash); }
        public string Find(int pathHash)
        {
            // Unknown keys give null.
            return _seen.TryGetValue(pathHash, out string name) ? name : null;
        }
    }
}
