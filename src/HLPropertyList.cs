using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Named values handed to the listeners of "OnPropertyStoreSave" to fill and of
/// "OnPropertyStoreLoad" to read. Values are kept as invariant text, so a value added as one
/// type reads back as another (a long saved as a string reads with AsLong). A missing or
/// unreadable value reads as the type's default.
/// </summary>
public class HLPropertyList
{
	readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();

	public IEnumerable<KeyValuePair<string, string>> Properties
	{
		get { return m_properties; }
	}

	public void AddProperty<T>(string name, T value)
	{
		m_properties[name] = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public void AddProperty(string name, int value)
	{
		AddProperty<int>(name, value);
	}

	public void AddProperty(string name, long value)
	{
		AddProperty<long>(name, value);
	}

	public void AddProperty(string name, bool value)
	{
		AddProperty<bool>(name, value);
	}

	public void AddProperty(string name, string value)
	{
		AddProperty<string>(name, value);
	}

	public bool PropertyValid(string name)
	{
		return m_properties.ContainsKey(name);
	}

	public string AsString(string name)
	{
		string value;
		return m_properties.TryGetValue(name, out value) ? value : string.Empty;
	}

	public int AsInt(string name)
	{
		int value;
		int.TryParse(AsString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	public long AsLong(string name)
	{
		long value;
		long.TryParse(AsString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	public bool AsBool(string name)
	{
		bool value;
		bool.TryParse(AsString(name), out value);
		return value;
	}
}
