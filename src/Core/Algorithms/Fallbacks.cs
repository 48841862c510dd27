/*
 * Returns fallback when the factory throws any exception.
 */
using System;
namespace Core.Algorithms
{
internal static class Fallbacks
{
public static T InvokeOrDefault<T>(Func<T>factory,T fallback){try{return factory();}catch(Exception){return fallback;}}}
}
