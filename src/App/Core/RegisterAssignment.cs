/*
 * Records one interval's allocation decision. A negative Register marks a spill, and Kind and Cost
 * describe it.
 */
namespace App.Core
{
    internal struct RegisterAssignment
    {
        public int Key;
        public int Register;
        public Scope2 Kind;
        public int Cost;
        public bool IsSpilled() { return Register < 0; }
        public RegisterAssignment(int key, int register, Scope2 kind, int cost) { Key = key; Register = register; Kind = kind; Cost = cost; }
    }
}
