/*
 * Runs named boolean checks and turns each failing one into a message of the form "name: message".
 * CollectFailures calls Run for every check in list order and does not stop at the first failure,
 * so the result lists all failures.
 */
using System;
using System.Collections.Generic;

namespace Algorithms2
{
    internal struct NamedCheck
    {
        public string Name;

        public Func<bool> Check;

        public string Message;

        public NamedCheck(string name, Func<bool> check, string message)
        {
            this.Name = name;
            this.Check = check;
            this.Message = message;
        }
    }

    internal static class CheckRunner
    {
        public static bool Run(NamedCheck namedCheck, out string failure)
        {
            // Assigned first because an out parameter must be set on every path; it stays null
            // when the check passes.
            failure = null;
            if (namedCheck.Check())
            {
                return true;
            }

            failure = namedCheck.Name + ": " + namedCheck.Message;
            return false;
        }

        public static List<string> CollectFailures(IReadOnlyList<NamedCheck> checks)
        {
            List<string> failures = new List<string>();
            foreach (NamedCheck namedCheck in checks)
            {
                string failure;
                if (!Run(namedCheck, out failure))
                {
                    failures.Add(failure);
                }
            }

            return failures;
        }
    }
}
