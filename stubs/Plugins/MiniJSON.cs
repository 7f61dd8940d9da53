// Replacement for MiniJSON's Json.Deserialize, handing on to Newtonsoft.Json. It gives the shapes
// MiniJSON gives: objects as Dictionary<string, object>, arrays as List<object>, integers as long,
// reals as double, strings as string (dates are not parsed), bools as bool, null as null; a text
// that is not JSON gives null. Serialize is not offered (the game never calls it).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try {
				using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					// Text after the value makes the whole text not JSON.
					if (reader.Read() && reader.TokenType != JsonToken.Comment)
						return null;
					return ToObject(token);
				}
			} catch (JsonException) {
				return null;
			}
		}

		private static object ToObject(JToken token)
		{
			if (token == null)
				return null;
			switch (token.Type) {
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
					dict[property.Name] = ToObject(property.Value);
				return dict;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token)
					list.Add(ToObject(item));
				return list;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				// Integer (long), Float (double), String and Boolean keep their value.
				return ((JValue)token).Value;
			}
		}
	}
}
