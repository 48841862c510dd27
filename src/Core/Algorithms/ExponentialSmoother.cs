/*
 * Moves Value toward Target by the clamped fraction Rate on each Step; e.g. value 0, target 10,
 * rate 0.5 steps to 5 then 7.5.
 */
using System;
using System.Linq;
namespace Core.Algorithms
{
internal struct ExponentialSmoother
{
public double Value;
public double Target;
public double Rate;
public ExponentialSmoother(double value,double target,double rate){Value=value;Target=target;Rate=rate<0d?0d:rate>1d?1d:rate;}
public void Step(){Value=Target+(Value-Target)*(1d-Rate);}
public void RaiseToAtLeast(double minimum){Value=Math.Max(Value,minimum);}}
}
