/*
 * Typed public and untyped internal delegates that convert an input into another value.
 */
namespace Tas.Json
{
    public delegate TValue ImporterFunc<TJson,TValue>(TJson input);
    delegate object ImporterFunc(object input);
}
