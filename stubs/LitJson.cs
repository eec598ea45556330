// Stand-in for LitJson (not served by NuGet): hands on to System.Text.Json, public fields included.
using System.Text.Json;

namespace LitJson
{
    public class JsonMapper
    {
        static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}
