// Stand-in for the MiniJSON library: JSON text to and from plain values in MiniJSON's shapes
// (Dictionary<string, object>, List<object>, long, double, string, bool, null). Newtonsoft.Json does
// the reading and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Returns null when the text is not one valid JSON value.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					JToken token = JToken.ReadFrom(reader);
					// Reading to the end turns any text after the first JSON value into an
					// exception, so that input gives null here; MiniJSON itself returns the first
					// value and ignores the rest.
					while (reader.Read())
					{
					}
					return FromToken(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return ToToken(obj).ToString(Formatting.None);
		}

		static object FromToken(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => FromToken(p.Value));
				case JTokenType.Array:
					return token.Select(FromToken).ToList();
				case JTokenType.Integer:
					object value = ((JValue)token).Value;
					return value is long ? value : (object)(double)token;
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
					return null;
				default:
					return (string)token;
			}
		}

		static JToken ToToken(object value)
		{
			if (value == null)
				return JValue.CreateNull();
			if (value is string || value is bool)
				return new JValue(value);
			if (value is char)
				return new JValue(value.ToString());
			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				var obj = new JObject();
				foreach (DictionaryEntry entry in dictionary)
					obj[entry.Key.ToString()] = ToToken(entry.Value);
				return obj;
			}
			var list = value as IEnumerable;
			if (list != null)
				return new JArray(list.Cast<object>().Select(ToToken));
			if (value.GetType().IsPrimitive || value is decimal)
				return new JValue(value);
			return new JValue(value.ToString());
		}
	}
}
