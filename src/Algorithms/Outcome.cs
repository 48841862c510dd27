/*
 * Success-or-failure result with a message; Ok carries an empty message and Fail carries the given
 * one.
 */
namespace Algorithms
{
    internal struct Outcome
    {
        public bool Succeeded;
        public string Message;

        public static Outcome Ok => new Outcome { Succeeded = true, Message = string.Empty };

        public static Outcome Fail(string message)
        {
            return new Outcome { Succeeded = false, Message = message };
        }
    }
}
