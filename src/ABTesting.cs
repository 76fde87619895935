/*
 * Writes externally supplied A/B values into the serialized fields of components through
 * reflection, and can also produce a snapshot of those fields. Each ABTesting component registers
 * itself in a static list on Awake. SetOverrides stores a static array of ABObject entries
 * (identifier, then components, then property overrides) and writes the values into every
 * registered object whose identifier matches. ApplyAllOverrides returns the soonest future expiry,
 * so the caller can reapply at that time; from then on, expired overrides write their expired
 * value. SnapshotAllFields walks the fields in the other direction and uses the same path syntax
 * ("a.b", "arr[2]") that ApplyOverrideToObject parses.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

public class ABTesting : MonoBehaviour
{
	/// <summary>
	/// One overridden field. m_property is a path such as "speed", "items[2]" or "config.rate".
	/// m_value applies until m_endTime (null means it never expires); after that, m_expiredValue is
	/// written instead. All values are strings and are converted to the field's type when applied.
	/// </summary>
	public class PropertyOverride
	{
		public string m_property;
		public string m_value;
        public DateTime? m_endTime;
        public string m_expiredValue;

		public PropertyOverride( string property, string propertyValue, DateTime? endTime, string expiredValue )
		{
			m_property = property;
			m_value = propertyValue;
            m_endTime = endTime;
            m_expiredValue = expiredValue;
		}
	}

	/// <summary>
	/// The overrides for one MonoBehaviour, matched by type name plus m_componentIndex. The index
	/// is the component's position among components with the same name on the object, with 0 for
	/// the first.
	/// </summary>
	public class ABComponent
	{
		public string m_componentType;
		public int m_componentIndex;
		public List<PropertyOverride> m_properties = new List<PropertyOverride>();

		public ABComponent()
		{
		}

		public ABComponent( string componentId, int componentIndex)
		{
			m_componentType = componentId;
			m_componentIndex = componentIndex;
		}

		/// <summary>
		/// Linear search that returns the first property with exactly this path, or null.
		/// </summary>
		public PropertyOverride FindProperty( string propertyName )
		{
			for( int i = 0; i < m_properties.Count; ++i )
			{
				if( m_properties[ i ].m_property == propertyName )
				{
					return m_properties[ i ];
				}
			}

			return null;
		}
	}

	/// <summary>
	/// All component overrides for one object, keyed by the same identifier that
	/// ABTesting.ObjectIdentifier holds.
	/// </summary>
	public class ABObject
	{
		public string m_objectIdentifier;
		public List<ABComponent> m_components = new List<ABComponent>();

		public ABObject( string objectId )
		{
			m_objectIdentifier = objectId;
		}

		/// <summary>
		/// Both the type name and the index must match. Returns null when there is no match.
		/// </summary>
		public ABComponent FindComponent( string typeName, int index )
		{
			for( int i = 0; i < m_components.Count; ++i )
			{
				if( m_components[ i ].m_componentType == typeName && m_components[ i ].m_componentIndex == index )
				{
					return m_components[ i ];
				}
			}

			return null;
		}
	}
	/// <summary>
	/// Raised at the end of every ApplyAllOverrides call, including calls made when no overrides
	/// are loaded.
	/// </summary>
	public static Action OnOverridesApplied;

	/// <summary>
	/// When left empty, ValidateIdentifier fills this from the game object's hierarchy path.
	/// </summary>
	[SerializeField] private string m_objectIdentifier; // Identifier used by A/B testing to look up values in overrides
	public string ObjectIdentifier { get { return m_objectIdentifier; } set { m_objectIdentifier = value; } }

    [SerializeField] private string[] m_propertiesToExpose = new string[0];
    /// <summary>
    /// Returns the same array as PropertiesToExpose. Awake replaces a null array with an empty one.
    /// </summary>
    public string[] ExposedProperties { get { return m_propertiesToExpose; } }

    // Keep track of all of the active AB objects, incase new overrides arrive and we need to apply them
    private static List<ABTesting> s_objects = new List<ABTesting>();
	// Keep track of the loaded sample overrides
	private static ABObject[] s_overrides = null;

    /// <summary>
    /// Filled by RegisterObject and read by GetCachedComponent, so RegisterObject must run before
    /// ApplyOverrides.
    /// </summary>
    private MonoBehaviour[] m_cachedComponents = null;

    // Loop through any active AB object and if an override is available for it, apply it
    public static DateTime? ApplyAllOverrides()
	{
        // Registered objects whose identifier has no override entry are left untouched.
        if( s_objects != null && s_overrides != null )
		{
			foreach( ABTesting abTest in s_objects )
			{
				ABObject abObject = FindObjectOverrides( abTest.ObjectIdentifier );
				if( abObject != null )
				{
					abTest.ApplyOverrides( abObject );
				}
			}
		}
        if (OnOverridesApplied != null)
        {
            OnOverridesApplied();
        }
        // Returns the next future expiry so the caller can reapply at that time, or null when no
        // overrides are loaded.
        return s_overrides != null ? GetSoonestExpiryTime() : null;
	}

    /// <summary>
    /// Stores the new override set and applies it to every registered object. Passing null clears
    /// the set and returns null without applying anything or raising OnOverridesApplied. Values
    /// already written to fields stay as they are.
    /// </summary>
    public static DateTime? SetOverrides(ABObject[] overrides)
	{
		s_overrides = overrides;

		if (s_overrides == null)
			return null;

        return ApplyAllOverrides();
	}

    public string[] PropertiesToExpose
	{
		get { return m_propertiesToExpose; }
	}

    // Register this object and apply any loaded overrides to it
	public void RegisterObject()
	{
		ValidateIdentifier();
        // The cache is filled before applying so that components can be resolved by type name and
        // index.
        m_cachedComponents = transform.GetComponents<MonoBehaviour>();


		// Applying here lets objects created after the overrides arrived pick them up straight
		// away.
		if( s_overrides != null )
		{
			// Find the object in the list of all overrides
			ABObject abObject = FindObjectOverrides( this.ObjectIdentifier );
			if( abObject != null )
			{
				// Apply this object's overridden properties
				this.ApplyOverrides( abObject );
			}
		}

		// Prevents double registration, since both Awake and RegisterABTests call this method.
		if( !s_objects.Contains( this ) )
		{
			s_objects.Add( this );
		}
	}

    /// <summary>
    /// Registers the ABTesting component on each given component's object, and skips objects that
    /// have none. Repeats in the array are not added to the list twice.
    /// </summary>
    public static void RegisterABTests<T>(T[] components) where T : MonoBehaviour
    {
        for (int i = 0; i < components.Length; i++)
        {
            ABTesting abTest = components[i].GetComponent<ABTesting>();
            if (abTest != null)
            {
                abTest.RegisterObject();
            }
        }
    }

    // find the "soonest" expiry time on the overrides
    private static DateTime? GetSoonestExpiryTime()
    {
        // Only end times strictly in the future count, and the earliest one wins. Example: with
        // the time at 10:00 and end times of 09:00, 10:05 and 10:02, the result is 10:02; the
        // 09:00 override has already expired.
        DateTime? soonestTime = null;
        foreach(ABObject abObject in s_overrides)
        {
            foreach(ABComponent abComponent in abObject.m_components)
            {
                foreach(PropertyOverride propOverride in abComponent.m_properties)
                {
                    if (propOverride.m_endTime != null)
                    {
                        // If HLTime is not trusted when a timed override is reached, the result
                        // found so far is reset to null.
                        if (HLTime.IsTrustedTime)
                        {
                            TimeSpan timeDiff = propOverride.m_endTime.Value - HLTime.GetCurrentTime().CurrentTime;
                        
                            if (soonestTime != null)
                            {
                                TimeSpan soonestDiff = soonestTime.Value - HLTime.GetCurrentTime().CurrentTime;
                                if(timeDiff.TotalSeconds > 0 && timeDiff.TotalSeconds < soonestDiff.TotalSeconds)
                                {
                                    soonestTime = propOverride.m_endTime;
                                }
                            }
                            else
                            {
                                if (timeDiff.TotalSeconds > 0)
                                {
                                    soonestTime = propOverride.m_endTime;
                                }
                            }
                        }
                        else
                        {
                            // time can't be trusted, so clear the soonest time found so far
                            soonestTime = null;
                        }
                    }
                }
            }
            
        }
        return soonestTime;
    }

	// Create the identifier string if not set
	private void ValidateIdentifier()
	{
		if( string.IsNullOrEmpty( m_objectIdentifier ) )
		{
			// The identifier comes from the hierarchy path with "_" as the separator, so objects
			// without an identifier still get a lookup key.
			m_objectIdentifier = Utilities.GetGameObjectPath( gameObject, "_" );
		}
	}

	private void Awake()
	{
        // Keeps ExposedProperties and PropertiesToExpose from ever returning null.
        if (m_propertiesToExpose == null)
        {
            m_propertiesToExpose = new string[0];
        }
        RegisterObject();
	}

	private void OnDestroy()
	{
        // Removing the object here stops ApplyAllOverrides from reaching destroyed objects.
        s_objects.Remove(this);
	}

    // Given a MonoBehaviour component, find its index (for retreiving the override at runtime)
    private int GetComponentIndex(MonoBehaviour component, MonoBehaviour[] components)
    {
        // Counts the earlier components of exactly the same type until the given component is
        // reached. Example: in [Foo, Bar, Foo], the second Foo gets 1. GetCachedComponent counts
        // in the same way, which is how snapshot entries and applied overrides refer to the same
        // component.
        int index = 0;
        foreach (MonoBehaviour test in components)
        {
            if (test == component)
            {
                return index;
            }
            if (test.GetType() == component.GetType())
            {
                index++;
            }
        }
        // Reached only when the component is not in the array. It then returns the number of
        // components of that type.
        return index;
    }

	// Create a snapshot of all possible A<->B testing fields and values on this object
	public ABObject SnapshotAllFields()
	{
		// Makes the snapshot key match the key that FindObjectOverrides looks up.
		ValidateIdentifier();

		ABObject abObject = new ABObject( m_objectIdentifier );
        MonoBehaviour[] components = GetComponents<MonoBehaviour>();

        foreach ( MonoBehaviour component in components )
		{
			// The ABTesting component itself is never snapshotted.
			if( component == this )
			{
				continue;
			}

            ABComponent newComponent = new ABComponent( component.GetType().Name, GetComponentIndex(component, components) );
            // Entries have no end time, and the current value is used as both the active value and
            // the expired value.
            SnapshotAllFieldsForObject(component, newComponent.m_properties, string.Empty);
            abObject.m_components.Add(newComponent);
		}
		
		return abObject;
	}

    public static bool IsValidObject(Type typeToCheck)
    {
        // True for classes that derive directly from object, except string; their fields are
        // recursed into as a nested group. Structs and classes with any other base are not
        // recursed into.
        return typeToCheck.BaseType == typeof(System.Object) && typeToCheck != typeof(string);
    }

    public static bool TypeIsValid(Type typeToCheck)
    {
        // The field types a snapshot considers: the listed primitives and their arrays, enums, any
        // array, and any class that derives directly from object.
        return typeToCheck == typeof(string[]) ||
                typeToCheck == typeof(string) ||
               typeToCheck == typeof(int[]) ||
               typeToCheck == typeof(int) ||
               typeToCheck == typeof(float[]) ||
               typeToCheck == typeof(float) ||
               typeToCheck == typeof(bool[]) ||
               typeToCheck == typeof(bool) || 
               typeToCheck.BaseType == typeof(System.Enum) ||
               typeToCheck.BaseType == typeof(System.Array) ||
               typeToCheck.BaseType == typeof(object[]) ||
               typeToCheck.BaseType == typeof(System.Object);
    }

    // snapshot an array and add to to valid fields
    private static void SnapshotArray<T>(string scopedArrayName, T[] arrayValues, List<ABTesting.PropertyOverride> validFields)
    {
        // A null array adds nothing. Entries are named "name[i]". For example, a float[] {1.5, 2}
        // stored in "speeds" gives "speeds[0]" = "1.5" and "speeds[1]" = "2".
        if(arrayValues != null)
        {
            for (int i = 0; i < arrayValues.Length; i++)
            {
                validFields.Add(new ABTesting.PropertyOverride(String.Format("{0}[{1}]", scopedArrayName, i), arrayValues[i].ToString(), null, arrayValues[i].ToString()));
            }
        }
    }

    private static void SnapshotObjectArray(string scopedArrayName, System.Array array, List<ABTesting.PropertyOverride> validFields)
    {
        if (array != null)
        {
            // Arrays with reference-type elements cast to object[], and each element is recursed
            // into with the scope "name[i].". Arrays of value types such as enums do not cast,
            // because array covariance covers only reference types.
            object[] objAcry = array as object[];
            if (objAcry != null)
            {
                for (int i = 0; i < objAcry.Length; i++)
                {
                    SnapshotAllFieldsForObject(objAcry[i], validFields, String.Format("{0}[{1}].", scopedArrayName, i));
                }
            }
            else
            {
                // If enum[], the below generic won't handle it
                for (int i = 0; i < array.Length; i++)
                {
                    object val = array.GetValue(i);
                    if (val != null && TypeIsValid(val.GetType()))
                    {
                        // Enums are stored as their integer value, the form in which
                        // ApplyOverrideToObject writes them back with Convert.ToInt32.
                        string value = val.GetType().BaseType == typeof(System.Enum) ? ((int)val).ToString() : val.ToString();
                        validFields.Add(new ABTesting.PropertyOverride(String.Format("{0}[{1}]", scopedArrayName, i), value, null, value));
                    }
                }
            }
        }
    }

    // given an object, snapshot all the fields and values (including other objects) 
    private static void SnapshotAllFieldsForObject(object obj, List<ABTesting.PropertyOverride> validFields, string scope)
    {
        if (obj == null)
        {
            // A null nested object is logged and skipped, so its fields produce no entries.
            Debug.LogWarning("NULL at " + scope);
            return;
        }
        // Takes the public and non-public instance fields of the object's runtime type.
        FieldInfo[] fields = obj.GetType().GetFields(
            BindingFlags.NonPublic | 
            BindingFlags.Instance | 
            BindingFlags.FlattenHierarchy | 
            BindingFlags.Public);

        foreach (FieldInfo field in fields)
        {
            if (TypeIsValid(field.FieldType))
            {
                // Arrays are checked first because TypeIsValid accepts every array type.
                if (field.FieldType.IsArray)
                {
                    if (field.FieldType == typeof(string[]))
                    {
                        SnapshotArray(scope + field.Name, field.GetValue(obj) as string[], validFields);
                    }
                    else if (field.FieldType == typeof(float[]))
                    {
                        SnapshotArray(scope + field.Name, field.GetValue(obj) as float[], validFields);
                    }
                    else if (field.FieldType == typeof(int[]))
                    {
                        SnapshotArray(scope + field.Name, field.GetValue(obj) as int[], validFields);
                    }
                    else if (field.FieldType == typeof(bool[]))
                    {
                        SnapshotArray(scope + field.Name, field.GetValue(obj) as bool[], validFields);
                    }
                    else if (field.FieldType.BaseType == typeof(System.Array))
                    {
                        // Covers the remaining arrays: enum arrays and arrays of classes.
                        SnapshotObjectArray(scope + field.Name, field.GetValue(obj) as System.Array, validFields);
                    }

                }
                else if (IsValidObject(field.FieldType))
                {
                    // Nested class fields get paths such as "settings.speed", because the dotted
                    // scope is passed down the recursion.
                    SnapshotAllFieldsForObject(field.GetValue(obj), validFields, scope + field.Name + ".");
                }
                else if (obj == null)
                {
                    Debug.LogWarning("NULL at " + scope);
                }
                else
                {
                    object objectValue = field.GetValue(obj);
                    // A null value becomes an empty string, and an enum becomes its integer text.
                    string value = (objectValue != null) ? 
                            ((field.FieldType.BaseType == typeof(System.Enum) ? ((int)objectValue).ToString() : objectValue.ToString())) :
                            string.Empty;
                    validFields.Add(new ABTesting.PropertyOverride(scope + field.Name, value, null, value));
                }
            }
        }
    }
	
    // Given an MonoBehaviour component, apply any overridden properties found in the exe's abOverrides
    private bool ApplyComponentOverrides( MonoBehaviour component, ABComponent abComponent )
    {
        // Every property is tried, even after one succeeds. The result is true if any field name
        // matched.
        bool didChange = false;
        for (int i = 0; i < abComponent.m_properties.Count; ++i)
        {
            PropertyOverride prop = abComponent.m_properties[i];
            // An expired override, or a timed one while HLTime is not trusted, writes
            // m_expiredValue instead of m_value.
            didChange |= ApplyOverrideToObject(component, prop.m_property, !HasOverrideExpired(prop) ? prop.m_value : prop.m_expiredValue);
        }
        return didChange;
    }

    // Given an object id, look for it in the loaded sample overrides
    private static ABObject FindObjectOverrides(string objectId)
    {
        // Requires s_overrides to be non-null; both callers check this first. Returns the first
        // entry with a matching identifier.
        for (int i = 0; i < s_overrides.Length; i++)
		{
			if( s_overrides[ i ].m_objectIdentifier == objectId )
			{
                return s_overrides[ i ];
			}
		}
		return null;
    }

    // Set properties for setting a/b override
    private void ApplyOverrides( ABObject abObject )
    {
        bool didChange = false;
        // Loop through all components in test
        for ( int i = 0; i < abObject.m_components.Count; i++ )
		{
            // Each override component is first matched against the cached components by type name
            // and index.
            ABComponent abComponent = abObject.m_components[ i ];

            // Retrieve this object's component from cached
            MonoBehaviour component = GetCachedComponent(abComponent.m_componentType, abComponent.m_componentIndex);

            // If component isn't present, it probably wasn't in the prefab - add it now
            if ( component == null )
            {
                // Looks up the type by its simple name among the MonoBehaviour subclasses in
                // ABTesting's assembly, then adds it to the game object.
                Type componentType = Array.Find(typeof(ABTesting).Assembly.GetTypes(), t => t.Name == abComponent.m_componentType && t.IsSubclassOf(typeof(MonoBehaviour)));
                // After the component is added, the cache is rebuilt so that later index lookups
                // see it.
                component = this.gameObject.AddComponent(componentType) as MonoBehaviour;
                // Re-cache these components - tres dodgy but rarely happens
                m_cachedComponents = transform.GetComponents<MonoBehaviour>();
            }

            // Set its properties using the override if still valid
            if ( component != null )
            {
                didChange |= ApplyComponentOverrides(component, abObject.m_components[i]);
            }
		}

        if (didChange)
        {
            // Calls OnABOverrideSet on every script on this object. Having no receiver is not an
            // error.
            gameObject.SendMessage("OnABOverrideSet", SendMessageOptions.DontRequireReceiver);
        }
    }

    private MonoBehaviour GetCachedComponent(string componentName, int index)
    {
        // Counts down index over the components whose type name matches, skipping this ABTesting.
        // Example: with the cache [Foo, ABTesting, Bar, Foo] and index 1, it returns the second
        // Foo. Returns null when there are fewer matches.
        for (int i = 0; i < m_cachedComponents.Length; i++)
        {
            // Ignore our own component
            if (m_cachedComponents[i] == this) continue;

            if (m_cachedComponents[i].GetType().Name == componentName)
            {
                if (index == 0)
                {
                    return m_cachedComponents[i];
                }
                index--;
            }
        }
        return null;
    }

    private static bool GetNameAndIndex(string nameAndIndex, ref string name, ref int index)
    {
        // Splits at the first '[' only. "items[3]" gives name "items", index 3 and true; "speed"
        // gives "speed", -1 and false. A non-numeric index makes Convert.ToInt32 throw a
        // FormatException.
        string[] splitArrayName = nameAndIndex.Split(new char[] { '[' }, 2);
        name = splitArrayName[0];

        if (splitArrayName.Length > 1)
        {
            index = Convert.ToInt32(splitArrayName[1].Replace("]", string.Empty)); // make sure we drop the bracket
            return true;
        }
        else
        {
            // no [index] found
            index = -1;
            return false;
        }
    }

    private static void ResizeArray(ref System.Array array, int newSize)
    {
        // Creates a new array with the same element type and copies the overlapping part; new
        // slots hold the default value. Example: length 3 resized to 5 keeps three elements and
        // adds two defaults. The caller must store the new array, because the field still points
        // at the old one.
        Type elementType = array.GetType().GetElementType();
        System.Array newArray = Array.CreateInstance(elementType, newSize);
        System.Array.Copy(array, newArray, Math.Min(array.Length, newArray.Length));
        array = newArray;
    }

    // overridden from fields
    private bool ApplyOverrideToObject( object obj, string propertyName, string newValue )
    {
        // Returns true once a field with the target name is found, even if the conversion fails or
        // the type is not handled. The result therefore means "matched" rather than "written".
        bool didSetValue = false;
		string fieldName = string.Empty;
		int arrayIndex = -1;
        bool isArray = false;
        FieldInfo[] fields = obj.GetType().GetFields(
            BindingFlags.NonPublic |
            BindingFlags.Instance |
            BindingFlags.FlattenHierarchy |
            BindingFlags.Public);

        // Loop through the nested properties until we find the one to override
        if (propertyName.Contains("."))
        {
            // Splits at the first dot, so "list[1].speed" becomes "list[1]" and "speed". The
            // remainder is then applied recursively to that array element or nested object.
            string[] objectAndProp = propertyName.Split(new char[] { '.' }, 2);

            // Strip any array "[x]" syntax from object name
            isArray = GetNameAndIndex(objectAndProp[0], ref fieldName, ref arrayIndex);

            foreach (FieldInfo field in fields)
            {
                if (field.Name == fieldName)
                {
                    // Can be either array item, or simple object
                    if (isArray)
                    {
                        if (field.FieldType.BaseType == typeof(object[]) || field.FieldType.BaseType == typeof(Array))
                        {
                            // Get the array item by index and apply referenced property
                            System.Collections.IList list = ((System.Collections.IList)field.GetValue(obj));
                            // Out-of-range indices are skipped here, so nested paths never grow an
                            // array.
                            if (arrayIndex >= 0 && arrayIndex < list.Count)
                            {
                                didSetValue |= ApplyOverrideToObject(list[arrayIndex], objectAndProp[1], newValue);
                            }
                        }
                    }
                    else
                    {
                        // Null nested objects are skipped rather than created.
                        if (field.FieldType.BaseType == typeof(System.Object) && field.GetValue(obj) != null)
                        {
                            // Get the object's field and apply the property
                            didSetValue |= ApplyOverrideToObject(field.GetValue(obj), objectAndProp[1], newValue);
                        }
                    }
                }
            }
            // Dotted paths stop here; the field pass below handles only leaf names.
            return didSetValue;
        }

        // First pass through object's fields and set this property
        isArray = GetNameAndIndex(propertyName, ref fieldName, ref arrayIndex);
        foreach (FieldInfo field in fields)
        {
            if (field.Name == fieldName)
            {
                didSetValue = true;
                if (field.FieldType.IsArray)
                {
                    // An array field named without an index counts as matched but is left
                    // unchanged.
                    if (arrayIndex < 0)
                    {
                        continue;
                    }

                    System.Collections.IList arrayList = ((System.Collections.IList)field.GetValue(obj));

                    // extend the array if needed
                    if (arrayIndex >= arrayList.Count)
                    {
                        // The array grows to index + 1. For example, a length-2 array written at
                        // [4] becomes length 5, with default values at [2] and [3]. The resized
                        // array is set back on the field because ResizeArray creates a new
                        // instance.
                        int newSize = arrayIndex + 1;
                        Array arrayField = (Array)arrayList;
                        ResizeArray(ref arrayField, newSize);
                        arrayList = arrayField;
                        field.SetValue(obj, arrayList);
                    }

                    // Attempt basic primitive types
                    try
                    {
                        // A failed conversion throws inside this try and is swallowed, which
                        // leaves the element unchanged.
                        if (field.FieldType == typeof(string[]))
                        {
                            arrayList[arrayIndex] = newValue;
                        }
                        else if (field.FieldType == typeof(int[]))
                        {
                            arrayList[arrayIndex] = Convert.ToInt32(newValue);
                        }
                        else if (field.FieldType == typeof(float[]))
                        {
                            arrayList[arrayIndex] = Convert.ToSingle(newValue);
                        }
                        else if (field.FieldType == typeof(double[]))
                        {
                            arrayList[arrayIndex] = Convert.ToDouble(newValue);
                        }
                        else if (field.FieldType == typeof(bool[]))
                        {
                            arrayList[arrayIndex] = Convert.ToBoolean(newValue);
                        }
                        // Attempt enums
                        else if (arrayList[arrayIndex].GetType().BaseType == typeof(System.Enum))
                        {
                            // Enum arrays are detected from the element's runtime type and written
                            // as an integer.
                            arrayList[arrayIndex] = Convert.ToInt32(newValue);
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    try
                    {
                        // handle enums
                        if (field.FieldType.BaseType == typeof(System.Enum))
                        {
                            // Enums are written from their integer form, which is the form
                            // SnapshotAllFieldsForObject produces.
                            field.SetValue(obj, Convert.ToInt32(newValue));
                        }
                        // Attempt basic primitive types
                        else if (field.FieldType == typeof(string))
                        {
                            field.SetValue(obj, newValue);
                        }
                        else if (field.FieldType == typeof(int))
                        {
                            field.SetValue(obj, Convert.ToInt32(newValue));
                        }
                        else if (field.FieldType == typeof(float))
                        {
                            field.SetValue(obj, Convert.ToSingle(newValue));
                        }
                        else if (field.FieldType == typeof(double))
                        {
                            field.SetValue(obj, Convert.ToDouble(newValue));
                        }
                        else if (field.FieldType == typeof(bool))
                        {
                            // Convert.ToBoolean accepts "True" and "False" in any letter case,
                            // which covers what bool.ToString gives in snapshots.
                            field.SetValue(obj, Convert.ToBoolean(newValue));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

		return didSetValue;
    }

    private bool HasOverrideExpired(PropertyOverride propOverride)
    {
        // An override with no end time never expires.
        if(propOverride.m_endTime != null)
        {
            if (HLTime.IsTrustedTime)
            {
                TimeSpan timeDiff = propOverride.m_endTime.Value - HLTime.GetCurrentTime().CurrentTime;
                if (timeDiff.TotalSeconds <= 0)
                {
                    return true;
                }
            }
            else
            {
                // When time is not trusted, every timed override counts as expired, so its expired
                // value is used.
                return true;
            }
        }
        return false;
    }
}
