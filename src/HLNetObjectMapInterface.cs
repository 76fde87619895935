/// <summary>
/// Keyed access to a JSON object for the wire objects. The last argument of each call says the
/// field is optional: an optional null value is left out when writing, and an optional key that is
/// missing reads as the type's default. A required key that is missing fails the read, and a value
/// of the wrong type fails either way. The generic forms take a wire object (HLNetSerializableObject)
/// or a plain value type, alone or as an array.
/// </summary>
public interface HLNetObjectMapInterface
{
	bool serialize(string key, long value, bool optional);
	bool serialize(string key, int value, bool optional);
	bool serialize(string key, bool value, bool optional);
	bool serialize(string key, string value, bool optional);
	bool serialize<T>(string key, T value, bool optional);
	bool serialize<T>(string key, T[] value, bool optional);

	bool deserialize(string key, out long value, bool optional);
	bool deserialize(string key, out int value, bool optional);
	bool deserialize(string key, out bool value, bool optional);
	bool deserialize(string key, out string value, bool optional);
	bool deserialize<T>(string key, out T value, bool optional);
	bool deserialize<T>(string key, out T[] value, bool optional);
}
