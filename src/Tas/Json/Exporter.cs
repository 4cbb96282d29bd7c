/*
 * Typed public and untyped internal delegates that write an object to a JsonWriter.
 */
namespace Tas.Json
{
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
    delegate void ExporterFunc(object obj, JsonWriter writer);
}
