/*
 * Stores a JSON object in two collections: a dictionary for lookup and a list that keeps each
 * key's first-write position, so enumeration follows write order. Wire objects write fields
 * through the serialize overloads. The string and generic forms go through Write and ToJsonValue,
 * which turn values into long, double, bool, string, nested maps or object[], recursing into
 * nested objects and arrays. The deserialize overloads go through Read and FromJsonValue, which
 * reverse that and create nested wire objects with Activator.CreateInstance. The long, int and
 * bool serialize forms store directly and ignore optional.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A JSON object: string keys, in the order they were written, to values that are null, long
/// (JSON integers), double, bool, string, HLNetObjectMap (objects) or object[] (arrays).
/// Enumerates as DictionaryEntry.
/// </summary>
public class HLNetObjectMap : HLNetObjectMapInterface, IEnumerable
{
	/// <summary>
	/// Only the indexer setter adds entries, so every key in m_keys is in m_values and the other
	/// way round.
	/// </summary>
	private Dictionary<string, object> m_values = new Dictionary<string, object>();
	private List<string> m_keys = new List<string>();

	public object this[string key]
	{
		get
		{
			object value;
			// A missing key and a stored null both read as null; ContainsKey tells them apart.
			m_values.TryGetValue(key, out value);
			return value;
		}
		set
		{
			// Rewriting an existing key replaces its value but keeps its original position in the
			// enumeration.
			if (!m_values.ContainsKey(key))
			{
				m_keys.Add(key);
			}
			m_values[key] = value;
		}
	}

	public int Count
	{
		get { return m_keys.Count; }
	}

	public bool ContainsKey(string key)
	{
		return m_values.ContainsKey(key);
	}

	public IEnumerator GetEnumerator()
	{
		foreach (string key in m_keys)
		{
			yield return new DictionaryEntry(key, m_values[key]);
		}
	}

	public bool serialize(string key, long value, bool optional)
	{
		this[key] = value;
		return true;
	}

	public bool serialize(string key, int value, bool optional)
	{
		// Widened so that stored integers are always long, which is what FromJsonValue reads.
		this[key] = (long)value;
		return true;
	}

	public bool serialize(string key, bool value, bool optional)
	{
		this[key] = value;
		return true;
	}

	public bool serialize(string key, string value, bool optional)
	{
		return Write(key, value, optional);
	}

	public bool serialize<T>(string key, T value, bool optional)
	{
		return Write(key, value, optional);
	}

	public bool serialize<T>(string key, T[] value, bool optional)
	{
		return Write(key, value, optional);
	}

	public bool deserialize(string key, out long value, bool optional)
	{
		return Read<long>(key, out value, optional);
	}

	public bool deserialize(string key, out int value, bool optional)
	{
		return Read<int>(key, out value, optional);
	}

	public bool deserialize(string key, out bool value, bool optional)
	{
		return Read<bool>(key, out value, optional);
	}

	public bool deserialize(string key, out string value, bool optional)
	{
		return Read<string>(key, out value, optional);
	}

	public bool deserialize<T>(string key, out T value, bool optional)
	{
		return Read<T>(key, out value, optional);
	}

	public bool deserialize<T>(string key, out T[] value, bool optional)
	{
		return Read<T[]>(key, out value, optional);
	}

	private bool Write(string key, object value, bool optional)
	{
		// A null that is not optional is still stored, as a JSON null.
		if (value == null && optional)
		{
			return true;
		}
		object jsonValue;
		if (!ToJsonValue(value, out jsonValue))
		{
			return false;
		}
		this[key] = jsonValue;
		return true;
	}

	private bool Read<T>(string key, out T value, bool optional)
	{
		value = default(T);
		object raw;
		if (!m_values.TryGetValue(key, out raw))
		{
			// A missing key leaves the type's default and succeeds only when the field is
			// optional.
			return optional;
		}
		object result;
		if (!FromJsonValue(raw, typeof(T), out result))
		{
			return false;
		}
		// A null result only comes from a stored null read as a reference type, and it leaves
		// value at default(T).
		if (result != null)
		{
			value = (T)result;
		}
		return true;
	}

	/// <summary>
	/// Turns a field value into what the map holds: numbers as long or double, wire objects as
	/// maps, arrays as object[]. False when a nested wire object refuses to serialize.
	/// </summary>
	private static bool ToJsonValue(object value, out object jsonValue)
	{
		jsonValue = value;
		if (value == null || value is string || value is bool || value is long || value is double || value is HLNetObjectMap)
		{
			return true;
		}
		if (value is int || value is short || value is byte)
		{
			// Narrower integers are widened, so 7 as a short is stored as 7L.
			jsonValue = Convert.ToInt64(value);
			return true;
		}
		if (value is float)
		{
			jsonValue = (double)(float)value;
			return true;
		}
		HLNetSerializableObject serializable = value as HLNetSerializableObject;
		if (serializable != null)
		{
			HLNetObjectMap map = new HLNetObjectMap();
			jsonValue = map;
			// The map is handed back even if the nested serialize fails, but Write then discards
			// it.
			return serializable.serialize(map);
		}
		Array array = value as Array;
		if (array != null)
		{
			object[] items = new object[array.Length];
			for (int i = 0; i < array.Length; i++)
			{
				// One element that cannot convert fails the whole array.
				if (!ToJsonValue(array.GetValue(i), out items[i]))
				{
					return false;
				}
			}
			jsonValue = items;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads a held value as the type asked for. Null reads as null for reference types and fails
	/// for value types; an integer out of range or of the wrong kind fails.
	/// </summary>
	private static bool FromJsonValue(object raw, Type type, out object result)
	{
		result = null;
		if (raw == null)
		{
			return !type.IsValueType;
		}
		// Arrays skip this shortcut unless asked for as object, so their elements are converted
		// one by one.
		if (type == typeof(object) || type.IsInstanceOfType(raw) && !type.IsArray)
		{
			result = raw;
			return true;
		}
		if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
		{
			long number;
			if (raw is long)
			{
				number = (long)raw;
			}
			else if (raw is double && Math.Floor((double)raw) == (double)raw)
			{
				number = (long)(double)raw;
			}
			else
			{
				return false;
			}
			try
			{
				// Convert.ChangeType throws OverflowException when a value does not fit, so
				// 3000000000 read as int fails.
				result = Convert.ChangeType(checked(number), type);
			}
			catch (OverflowException)
			{
				return false;
			}
			return true;
		}
		if (type == typeof(double) || type == typeof(float))
		{
			if (raw is long || raw is double)
			{
				result = Convert.ChangeType(raw, type);
				return true;
			}
			return false;
		}
		if (typeof(HLNetSerializableObject).IsAssignableFrom(type))
		{
			HLNetObjectMap map = raw as HLNetObjectMap;
			if (map == null)
			{
				return false;
			}
			// The type must have a public parameterless constructor; the object is returned even
			// when its deserialize fails, but Read then ignores it.
			HLNetSerializableObject item = (HLNetSerializableObject)Activator.CreateInstance(type);
			result = item;
			return item.deserialize(map);
		}
		if (type.IsArray)
		{
			object[] items = raw as object[];
			if (items == null)
			{
				return false;
			}
			Type elementType = type.GetElementType();
			Array array = Array.CreateInstance(elementType, items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				object element;
				// A null element fails when the element type is a value type.
				if (!FromJsonValue(items[i], elementType, out element))
				{
					return false;
				}
				array.SetValue(element, i);
			}
			result = array;
			return true;
		}
		return false;
	}
}
