/// <summary>
/// A wire object that writes itself into an HLNetObjectMapInterface and reads itself back. The
/// CTNetTypes classes implement it with plain public serialize and deserialize methods; the map
/// calls them for nested objects and arrays of objects.
/// </summary>
public interface HLNetSerializableObject
{
	bool serialize(HLNetObjectMapInterface objectMap);

	bool deserialize(HLNetObjectMapInterface objectMap);
}
