/*
 * Hash and element count describing a sequence; Empty has both set to zero.
 */
namespace Algorithms2
{
    internal struct Signature
    {
        public int Hash;
        public int Count;

        public static Signature Empty => new Signature { Hash = 0, Count = 0 };
    }
}
