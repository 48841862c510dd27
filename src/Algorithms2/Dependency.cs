/*
 * Records that node index Dependent must come after node index Prerequisite, as consumed by
 * TopologicalOrder.Sort.
 */
namespace Algorithms2
{
    internal struct Dependency
    {
        public int Dependent;

        public int Prerequisite;

        public Dependency(int dependent, int prerequisite)
        {
            this.Dependent = dependent;
            this.Prerequisite = prerequisite;
        }
    }
}
