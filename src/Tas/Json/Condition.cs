/*
 * Internal tags naming JSON positions: inside an array or object, property or value.
 */
namespace Tas.Json
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
