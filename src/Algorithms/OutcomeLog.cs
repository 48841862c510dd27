using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Ordered log of named outcomes.
    /// </summary>
    internal sealed class OutcomeLog
    {
        private readonly List<(string Name, Outcome Result)> _entries = new List<(string, Outcome)>();

        public void Record(string name, Outcome outcome)
        {
            _entries.Add((name, outcome));
        }

        /// <summary>Returns false and the first failure if any entry failed; otherwise true.</summary>
        public bool FirstFailure(out string name, out string message)
        {
            // Entries are checked in recording order, so the earliest failure is reported even
            // when later ones exist.
            foreach (var entry in _entries)
            {
                if (!entry.Result.Succeeded)
                {
                    name = entry.Name;
                    message = entry.Result.Message;
                    return false;
                }
            }
            // With no failures, including an empty log, name and message are empty.
            name = string.Empty;
            message = string.Empty;
            return true;
        }
    }
}
