/*
 * Converts between HLNetObjectMap trees and JSON text for CTNet messages. Encode walks the map
 * recursively with a Utf8JsonWriter. Decode parses with JsonDocument and copies every element into
 * maps, arrays and primitives before the document is disposed.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// Writes an HLNetObjectMap as JSON text and reads JSON text back into maps, with integers as long,
/// other numbers as double and arrays as object[].
/// </summary>
public static class HLNetJSONSerializer
{
	public static string Encode(HLNetObjectMap objectMap)
	{
		if (objectMap == null)
		{
			return null;
		}
		using (MemoryStream stream = new MemoryStream())
		{
			// The writer has to be disposed, which flushes its buffer, before the stream is read;
			// reading inside this block could return truncated JSON.
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
			{
				WriteValue(writer, objectMap);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	/// <summary>
	/// Null when the text is not JSON or its top level is not a T.
	/// </summary>
	public static T Decode<T>(string json) where T : class
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				// ReadValue copies all data out, so nothing returned refers to the document after
				// it is disposed.
				return ReadValue(document.RootElement) as T;
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static void WriteValue(Utf8JsonWriter writer, object value)
	{
		if (value == null)
		{
			writer.WriteNullValue();
		}
		else if (value is string)
		{
			writer.WriteStringValue((string)value);
		}
		else if (value is bool)
		{
			writer.WriteBooleanValue((bool)value);
		}
		else if (value is long)
		{
			writer.WriteNumberValue((long)value);
		}
		else if (value is double)
		{
			writer.WriteNumberValue((double)value);
		}
		else if (value is HLNetObjectMap)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (HLNetObjectMap)value)
			{
				// Keys are cast to string, and properties are written in the map's enumeration
				// order.
				writer.WritePropertyName((string)entry.Key);
				WriteValue(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is object[])
		{
			writer.WriteStartArray();
			foreach (object item in (object[])value)
			{
				WriteValue(writer, item);
			}
			writer.WriteEndArray();
		}
		else
		{
			// Any type not matched above, including int, float and enums, is written as an
			// invariant-culture string. For example, int 42 becomes "42" and 1.5f becomes "1.5",
			// and reading them back gives strings.
			writer.WriteStringValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	private static object ReadValue(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				HLNetObjectMap map = new HLNetObjectMap();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					map[property.Name] = ReadValue(property.Value);
				}
				return map;
			case JsonValueKind.Array:
				object[] items = new object[element.GetArrayLength()];
				int i = 0;
				foreach (JsonElement item in element.EnumerateArray())
				{
					items[i++] = ReadValue(item);
				}
				return items;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long number;
				// An integer that fits a long stays exact, so 3 gives 3L. A value like 3.5, or one
				// past the long range such as 9223372036854775808, falls back to double.
				if (element.TryGetInt64(out number))
				{
					return number;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}
