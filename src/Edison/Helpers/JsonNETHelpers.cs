/*
 * Parses JSON text into an object of the given type with Json.NET.
 */
using Newtonsoft.Json;

namespace Edison.Helpers.JsonNETHelpersNs
{
    public static class JsonNETHelpers
    {
        public static T Deserialisera<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
