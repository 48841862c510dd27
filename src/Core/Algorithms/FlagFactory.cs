using System;

namespace Core.Algorithms
{
    /// <summary>
    /// Builds a slot from its flags and a non-negative level.
    /// </summary>
    internal static class FlagFactory
    {

        /// <summary>
        /// Negative levels are raised to zero, so a created slot never holds a level below zero.
        /// </summary>
        public static Slot Create(
            bool active, bool visible, int level)
        {
            return new Slot
            {
                Active = active,
                Visible = visible,
                Level = Math.Max(0, level)
            };
        }
    }
}
