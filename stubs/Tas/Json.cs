// Stand-in for the TAS SDK's JSON mapper: forwards to LitJson.
namespace Tas.Json
{
    /// <summary>
    /// Writes public fields and properties of objects, lists, arrays and dictionaries as JSON.
    /// </summary>
    public static class JsonMapper
    {
        public static string ToJson(object obj)
        {
            return LitJson.JsonMapper.ToJson(obj);
        }
    }

    public class JsonWriter : LitJson.JsonWriter
    {
    }

    public interface IJsonWrapper : LitJson.IJsonWrapper
    {
    }
}
