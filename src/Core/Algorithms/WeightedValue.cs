/*
 * Pairs a value with a weight clamped to [0,1]; HasWeightAtLeast compares inclusively.
 */
namespace Core.Algorithms
{
internal struct WeightedValue<T>
{
public T Value;
public double Weight;
public WeightedValue(T value,double weight){Value=value;Weight=weight<0d?0d:weight>1d?1d:weight;}
public bool HasWeightAtLeast(double minimum){return Weight>=minimum;}}
}
