/*
 * Value tagged with the version it was computed at, as stored by VersionedCache.
 */
namespace Algorithms
{
    internal struct Stamped<T>
    {
        public T Value;
        public long Version;

        public Stamped(T value, long version)
        {
            Value = value;
            Version = version;
        }
    }
}
