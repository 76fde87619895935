using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CTNetTypes;
using UnityEngine;
using SonicDash;

namespace SonicDash
{
	/// <summary>
	/// This class is responsible for extracting data from
	/// a player state and converting it into generic key-value
	/// information that can be stored in the general HLPropertyStore.
	/// It handles serialization and deserialization of player state
	/// data.
	/// </summary>
	public class PlayerStateDictionary : ICloneable
	{
		/// <summary>
		/// Public instance properties only; the same flags are repeated inline in
		/// DecodePropertyAndSet and AddObjectToDictionary, so a change here must be made there too.
		/// </summary>
		private const BindingFlags m_bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty;
		private Dictionary<string, string> m_dictionary = new Dictionary<string, string>();

		public PlayerStateDictionary()
		{
		}

		public bool HasContents()
		{
			return m_dictionary.Count > 0;
		}
		
		/// <summary>
		/// Returns the live backing dictionary, not a copy; writes through it change this object.
		/// </summary>
		public IDictionary getDictionary()
		{
			return m_dictionary;
		}

		/// <summary>
		/// A missing key yields string.Empty, so callers cannot tell an absent key from a stored
		/// empty string.
		/// </summary>
		public string ExtractData(string keyname)
		{
			string result;
			if (m_dictionary.TryGetValue(keyname, out result))
			{
				return result;
			}
			return string.Empty;
		}

		/// <summary>
		/// Copies entries into a fresh dictionary so later ApplyTransaction calls on the clone
		/// leave this instance unchanged.
		/// </summary>
		public object Clone()
		{
			PlayerStateDictionary newDictionary = new PlayerStateDictionary();
			newDictionary.m_dictionary = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> pair in m_dictionary)
			{
				newDictionary.m_dictionary.Add(pair.Key, pair.Value);
			}
			return newDictionary;
		}

        /// <summary>
        /// Converts the player state dictionary into a new object that can be used
        /// for network serialization.
        /// </summary>
		public static PlayerStateDataPairArray ToPlayerStateDataDictionary(PlayerStateDictionary dictionary)
		{
			// Pair order follows dictionary enumeration order, so callers must not rely on it.
			PlayerStateDataPair[] pairDictionary = new PlayerStateDataPair[dictionary.m_dictionary.Count];
			int counter = 0;
			foreach (KeyValuePair<string, string> pair in dictionary.m_dictionary)
			{
				pairDictionary[counter] = new PlayerStateDataPair();
				pairDictionary[counter].K = pair.Key;
				pairDictionary[counter].V = pair.Value;
				counter++;
			}
			return new PlayerStateDataPairArray() { PlayerStateData = pairDictionary };
		}

		/// <summary>
		/// A null PlayerStateData array gives an empty dictionary; a duplicate K throws from
		/// Dictionary.Add.
		/// </summary>
		public static PlayerStateDictionary FromPlayerStateDataDictionary(PlayerStateDataPairArray pairs)
		{
			PlayerStateDictionary dictionary = new PlayerStateDictionary();
			if (pairs.PlayerStateData != null)
			{
				for (int i = 0; i < pairs.PlayerStateData.Length; i++)
				{
					dictionary.m_dictionary.Add(pairs.PlayerStateData[i].K, pairs.PlayerStateData[i].V);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Translates a dictionary object into a playerstate.
		/// This works recursively to reflect on the properties
		/// and fill out the relevant sub objects.
		/// </summary>
		public static void ToPlayerState(PlayerStateDictionary dictionary, PlayerState playerStateToFill)
		{
			if (playerStateToFill == null)
			{
				return;
			}
			if (dictionary.m_dictionary == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> pair in dictionary.m_dictionary)
			{
				DecodePropertyAndSet(playerStateToFill, pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Converts the stored string to the property's type; an unhandled type whose runtime type
		/// differs from value's is silently not written.
		/// </summary>
		private static void SetValue(PropertyInfo property, object propertyObject, object value, object[] indexArray)
		{
			if (!property.CanWrite)
			{
				return;
			}

			Type propertyType = property.PropertyType;
			if (propertyType == typeof(int) ||
				propertyType == typeof(float) ||
				propertyType == typeof(UInt32) ||
				propertyType == typeof(Int64) ||
				propertyType == typeof(sbyte) ||
				propertyType == typeof(byte) ||
				propertyType == typeof(Int16) ||
				propertyType == typeof(UInt16) ||
				propertyType == typeof(UInt64) ||
				propertyType == typeof(Double) ||
				propertyType == typeof(Decimal) ||
				propertyType == typeof(bool))
			{
				property.SetValue(propertyObject, Convert.ChangeType(value, property.PropertyType), indexArray);
			}
			else if (propertyType.IsEnum)
			{
				// Enums are stored as their int value, matching AddBasicTypeToDictionary.
				int enumValue = (int)Convert.ChangeType(value, typeof(int));
				property.SetValue(propertyObject, Enum.ToObject(propertyType, enumValue), indexArray);
			}
			else if (propertyType == typeof(DateTime))
			{
				// DateTime is stored as DateTime.ToBinary text, which keeps Kind; e.g. "5249..."
				// parses back through FromBinary.
				DateTime time = DateTime.FromBinary((long)Convert.ChangeType(value, typeof(long)));
				property.SetValue(propertyObject, time, indexArray);
			}
			else if (propertyType.IsArray)
			{
				// For array properties the element is written in place; GetValue has already grown
				// the array to fit the index.
				Array allocatedArray = (Array)property.GetValue(propertyObject, null);
				SetValue(allocatedArray, value, (int)Convert.ChangeType(indexArray[0], typeof(int)));
			}
			else if (propertyType == typeof(string))
			{
				property.SetValue(propertyObject, value, indexArray);
			}
			else if (propertyType == value.GetType())
			{
				property.SetValue(propertyObject, value, indexArray);
			}

		}

		/// <summary>
		/// Same type table as the property overload, minus enums and strings other than exact-type
		/// matches.
		/// </summary>
		private static void SetValue(Array array, object value, int index)
		{
			Type arrayType = array.GetType().GetElementType();
			if (arrayType == typeof(int) ||
				arrayType == typeof(float) ||
				arrayType == typeof(UInt32) ||
				arrayType == typeof(Int64) ||
				arrayType == typeof(sbyte) ||
				arrayType == typeof(byte) ||
				arrayType == typeof(Int16) ||
				arrayType == typeof(UInt16) ||
				arrayType == typeof(UInt64) ||
				arrayType == typeof(Double) ||
				arrayType == typeof(Decimal) ||
				arrayType == typeof(bool))
			{
				array.SetValue(Convert.ChangeType(value, arrayType), index);
			}
			else if (arrayType == typeof(DateTime))
			{
				DateTime time = DateTime.FromBinary((long)Convert.ChangeType(value, typeof(long)));
				array.SetValue(time, index);
			}
			else if (arrayType == value.GetType())
			{
				array.SetValue(value, index);
			}
		}

		/// <summary>
		/// Splits off the first path segment, e.g. "A[2].B" gives property "A", index "2", rest
		/// "B", and recurses on the rest.
		/// </summary>
		private static void DecodePropertyAndSet(object startObject, string key, string valueToSet)
		{
			string strippedKey = key;
			string extractedKeyString = null;

			int firstDotIndex = key.IndexOf('.');
			if (firstDotIndex != -1)
			{
				strippedKey = key.Remove(firstDotIndex);
				extractedKeyString = key.Substring(firstDotIndex + 1);
			}

			string indexString = null;
			int firstOpenBracketIndex = strippedKey.IndexOf('[');
			if (firstOpenBracketIndex != -1)
			{
				// Assumes a closing bracket after the opening one; a missing ']' makes the length
				// negative and Substring throws.
				indexString = strippedKey.Substring(firstOpenBracketIndex + 1, strippedKey.IndexOf(']') - (firstOpenBracketIndex + 1));
				strippedKey = strippedKey.Remove(firstOpenBracketIndex);
			}

			PropertyInfo property = startObject.GetType().GetProperty(strippedKey, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
			// If the property is invalid (we don't understand it), we just ignore it.
			if (property != null)
			{
				// If we have a request for arraysomething or dictionarysomething, we must get the property object from the answer.
				// If not, the object itself is the property object.
				object[] argumentArgray = null;
				if (indexString != null)
				{
					if (property.PropertyType.IsArray)
					{
						// indices are always expected as ints for arrays
						object arrayIndexValue = Convert.ChangeType(indexString, typeof(int));
						argumentArgray = new object[] { arrayIndexValue };
					}
					else if (property.GetIndexParameters().Length > 0)
					{
						object containerIndexValue = Convert.ChangeType(indexString, property.GetIndexParameters()[0].ParameterType);
						argumentArgray = new object[] { containerIndexValue };
					}
				}
				// Creates missing dictionary entries, list slots or array cells so the recursion
				// has an object to descend into.
				object propertyObject = GetValue(property, startObject, argumentArgray);

				if (extractedKeyString != null)
				{
					// A class member still unset (a date never stored) is made here, so the
					// recursion has an object to fill; the write-back below stores it.
					if (propertyObject == null)
					{
						propertyObject = CreateInstance(property.PropertyType);
					}
					DecodePropertyAndSet(propertyObject, extractedKeyString, valueToSet);
					// Writes the sub-object back after recursion so value-type members (structs)
					// modified on a boxed copy are stored.
					if (!propertyObject.GetType().IsByRef)
					{
						SetValue(property, startObject, propertyObject, argumentArgray);
					}
				}
				else
				{
					SetValue(property, startObject, valueToSet, argumentArgray);
				}
			}
		}

		private static object CreateInstance(Type type)
		{
			if (type == typeof(string))
			{
				return new string(string.Empty.ToCharArray());
			}
			return Activator.CreateInstance(type);
		}

		private static object GetValue(PropertyInfo property, object obj, object[] indexArray)
		{
			Type parentType = obj.GetType();
			Type propertyType = property.PropertyType;
			if (parentType.IsGenericType)
			{
				if (parentType.GetGenericTypeDefinition() == typeof(Dictionary<, >))
				{
					IDictionary iDict = obj as IDictionary;
					// indexArray is null when the key had no brackets; this branch only runs on a
					// Dictionary parent with an index.
					if (indexArray.Length > 0 && !iDict.Contains(indexArray[0]))
					{
						iDict.Add(indexArray[0], CreateInstance(property.PropertyType));
					}
				}
				else if (parentType.GetGenericTypeDefinition() == typeof(List<>))
				{
					IList iList = obj as IList;
					if (indexArray.Length > 0)
					{
						int expandedDegree = (int)Convert.ChangeType(indexArray[0], typeof(int));
						// Pads the list with new instances until the index exists, e.g. Count 1
						// and index 3 adds three items.
						while (iList.Count <= expandedDegree)
						{
							iList.Add(CreateInstance(propertyType));
						}
					}
				}
			}

			if (propertyType.IsArray)
			{
				// Looks like a normal array
				int arrayIndex = (int)Convert.ChangeType(indexArray[0], typeof(int));
				// Array needs index+1 elements; a shorter array is replaced by a larger copy,
				// keeping old values.
				int minArraySize = arrayIndex + 1;

				Array array = (Array)property.GetValue(obj, null);

				if (array == null)
				{
					object newArray = Activator.CreateInstance(propertyType, new object[] { minArraySize });
					property.SetValue(obj, newArray, null);
				}
				else if (array.Length < minArraySize)
				{
					object newArray = Activator.CreateInstance(propertyType, new object[] { minArraySize });
					Array.Copy(array, (Array)newArray, array.Length);
					property.SetValue(obj, newArray, null);
				}
				array = (Array)property.GetValue(obj, null);
				return array.GetValue(arrayIndex);
			}
			return property.GetValue(obj, indexArray);
		}

		/// <summary>
		/// Takes a player state object and converts its contents into a PlayerStateDictionary, so it can be 
		/// downloaded, flattened or applied as a transaction.
		/// </summary>
		/// <returns></returns>
		public static PlayerStateDictionary FromPlayerState(PlayerState playerState)
		{
			if (playerState == null)
			{
				return null;
			}
			PlayerStateDictionary stateDictionary = new PlayerStateDictionary();

			stateDictionary.AddObjectToDictionary(string.Empty, playerState);
			return stateDictionary;
		}

		private void AddObjectToDictionary(string basePath, object objectToAdd)
		{
			if (objectToAdd == null)
			{
				return;
			}
			Type type = objectToAdd.GetType();
			// Obsolete types and properties are left out, so their keys disappear and appear as
			// removals in a diff.
			bool isObsolete = type.IsDefined(typeof(ObsoleteAttribute), true);
			if (isObsolete)
			{
				// We don't process obsolete values anymore.
				return;
			}
			bool isStruct = type.IsDefined(typeof(PlayerStateStruct), true);
			if (type.IsGenericType)
			{
				if (type.GetGenericTypeDefinition() == typeof(Dictionary<, >))
				{
					System.Collections.IDictionary dictionary = (System.Collections.IDictionary)objectToAdd;
					AddDictionaryToDictionary(basePath, dictionary);
				}
				else if (type.GetGenericTypeDefinition() == typeof(List<>))
				{
					System.Collections.IList list = (System.Collections.IList)objectToAdd;
					AddListToDictionary(basePath, list);
				}
				else
				{
					// Error unhandled type.
				}
			}
			else if (type.IsArray)
			{
				Array array = (objectToAdd as Array);
				AddArrayToDictionary(basePath, array);
			}
			else if (type == typeof(string))
			{
				AddBasicTypeToDictionary(basePath, objectToAdd);
			}
			else if (type.IsClass || isStruct)
			{
				// peel out the props
				PropertyInfo[] typeProps = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
				for (int i = 0; i < typeProps.Length; i++)
				{
					if (typeProps[i].CanWrite)
					{
						bool isObsoleteProperty = typeProps[i].IsDefined(typeof(ObsoleteAttribute), true);
						if (!isObsoleteProperty)
						{
							// Paths start with "." at the root; AddBasicTypeToDictionary strips
							// that leading dot.
							string newProperyPath = string.Format("{0}.{1}", basePath, typeProps[i].Name);
							object newProperty = typeProps[i].GetValue(objectToAdd, null);
							AddObjectToDictionary(newProperyPath, newProperty);
						}
					}
				}
			}
			else
			{
				AddBasicTypeToDictionary(basePath, objectToAdd);
			}
		}

		private void AddBasicTypeToDictionary(string path, object objectToAdd)
		{
			// path must be non-empty; a basic value at the root would index an empty string and
			// throw.
			if (path[0] == '.')
			{
				path = path.Substring(1);
			}
			Type type = objectToAdd.GetType();
			if (type == typeof(string))
			{
				string value = (string)objectToAdd;
				// Dictionary.Add throws if two members flatten to the same path.
				m_dictionary.Add(path, value);
			}
			else if (type == typeof(Int32))
			{
				int value = (Int32)objectToAdd;
				m_dictionary.Add(path, value.ToString());
			}
			else if (type == typeof(Int64))
			{
				long value = (Int64)objectToAdd;
				m_dictionary.Add(path, value.ToString());
			}
			else if (type == typeof(float))
			{
				float value = (float)objectToAdd;
				// float, double and bool use culture-sensitive ToString, while Convert.ChangeType
				// parses them back with the current culture.
				m_dictionary.Add(path, value.ToString());
			}
			else if (type == typeof(double))
			{
				double value = (double)objectToAdd;
				m_dictionary.Add(path, value.ToString());
			}
			else if (type == typeof(DateTime))
			{
				DateTime value = (DateTime)objectToAdd;
				m_dictionary.Add(path, value.ToBinary().ToString());
			}
			else if (type.IsEnum)
			{
				int value = (int)objectToAdd;
				m_dictionary.Add(path, value.ToString());
			}
			else if (type == typeof(bool))
			{
				bool value = (bool)objectToAdd;
				m_dictionary.Add(path, value.ToString());
			}
			else
			{
				// There is a missing field to add!
			}
		}

		private void AddDictionaryToDictionary(string path, IDictionary dictionary)
		{
			ICollection keys = dictionary.Keys;
			PropertyInfo indexProp = dictionary.GetType().GetProperty("Item");
			foreach (object key in keys)
			{
				// Dictionary keys are written with ToString, so keys must round-trip through
				// Convert.ChangeType to the indexer type.
				string newProperyPath = string.Format("{0}.Item[{1}]", path, key.ToString());
				object value = indexProp.GetValue(dictionary, new object[] { key });
				AddObjectToDictionary(newProperyPath, value);
			}
		}

		private void AddListToDictionary(string path, IList list)
		{
			PropertyInfo indexProp = list.GetType().GetProperty("Item");
			for (int i = 0; i < list.Count; i++)
			{
				int localI = i;
				string newProperyPath = string.Format("{0}.Item[{1}]", path, localI.ToString());
				object value = indexProp.GetValue(list, new object[] { localI });
				AddObjectToDictionary(newProperyPath, value);
			}
		}

		private void AddArrayToDictionary(string path, Array array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				// Arrays use "[i]" directly, unlike lists and dictionaries which go through
				// "Item[i]".
				string newProperyPath = string.Format("{0}[{1}]", path, i.ToString());
				AddObjectToDictionary(newProperyPath, array.GetValue(i));
			}
		}

		/// <summary>
		/// Applys a transaction that contains changes to the PlayerState.
		/// </summary>
		/// <param name="transaction">The transaction to apply</param>
		public void ApplyTransaction(PlayerStateDataTransaction transaction)
		{
			PlayerStateDataPairArray result = transaction.Removals;
			for (int i = 0; i < result.PlayerStateData.Length; i++)
			{
				if (m_dictionary.ContainsKey(result.PlayerStateData[i].K))
				{
					m_dictionary.Remove(result.PlayerStateData[i].K);
				}
			}
			PlayerStateDataPairArray result2 = transaction.Additions;
			for (int i = 0; i < result2.PlayerStateData.Length; i++)
			{
				if (!m_dictionary.ContainsKey(result2.PlayerStateData[i].K))
				{
					m_dictionary.Add(result2.PlayerStateData[i].K, result2.PlayerStateData[i].V);
				}
			}
			PlayerStateDataPairArray result3 = transaction.Updates;
			for (int i = 0; i < result3.PlayerStateData.Length; i++)
			{
				if (m_dictionary.ContainsKey(result3.PlayerStateData[i].K))
				{
					m_dictionary[result3.PlayerStateData[i].K] = result3.PlayerStateData[i].V;
				}
			}
		}

		/// <summary>
		/// Calculates which key/value values were added in the to dictionary when
		/// compared to the from dictionary. This works in the specific case that
		/// the from dictionary and the to dictionary share an ancestor, and some of the
		/// keys between them have been edited or added. Another way to put it is that
		/// on client A (or the server) the value from was saved, then restored from save
		/// (meaning it is identical to the ancestor), and then committed as to. On Client B, a player state was created
		/// from the same ancestor, and different values were updated or added.
		/// </summary>
		/// <param name="from">This is the dictionary before the last set of update operations were applied from the server.</param>
		/// <param name="to">This is the new dictionary that updates have been applied to.</param>
		/// <returns>The transaction needed to turn from into to.</returns>
		public static PlayerStateDictionary GetDifference_Additions(PlayerStateDictionary from, PlayerStateDictionary to)
		{
			// Keys in to that are not in from; values are taken from to.
			PlayerStateDictionary returnValue = new PlayerStateDictionary();

			foreach (KeyValuePair<string, string> pair in to.m_dictionary)
			{
				if (!from.m_dictionary.ContainsKey(pair.Key))
				{
					returnValue.m_dictionary.Add(pair.Key, pair.Value);
				}
			}
			return returnValue;
		}


		/// <summary>
		/// Calculates which key/value values were removed in the to dictionary when
		/// compared to the from dictionary. This works in the specific case that
		/// the from dictionary and the to dictionary share an ancestor, and some of the
		/// keys between them have been edited or added. Another way to put it is that
		/// on client A the value from was saved, then restored from save
		/// (meaning it is identical to the ancestor), and then committed as to. On Client B, a player state was created
		/// from the same ancestor, and different values were updated or added.
		/// </summary>
		/// <param name="from">This is the dictionary before the last set of update operations were applied from the server.</param>
		/// <param name="to">This is the new dictionary that updates have been applied to.</param>
		/// <returns>The transaction needed to turn from into to.</returns>
		public static PlayerStateDictionary GetDifference_Removals(PlayerStateDictionary from, PlayerStateDictionary to)
		{
			// Removals are the additions in reverse direction; values come from from.
			return GetDifference_Additions(to, from);
		}

		/// <summary>
		/// Calculates which key/value values were edited in the to dictionary when
		/// compared to the from dictionary. This works in the specific case that
		/// the from dictionary and the to dictionary share an ancestor, and some of the
		/// keys between them have been edited or added. Another way to put it is that
		/// on client A the value from was saved, then restored from save
		/// (meaning it is identical to the ancestor), and then committed as to. On Client B, a player state was created
		/// from the same ancestor, and different values were updated or added.
		/// </summary>
		/// <param name="from">This is the dictionary before the last set of update operations were applied from the server.</param>
		/// <param name="to">This is the new dictionary that updates have been applied to.</param>
		/// <returns>The transaction needed to turn from into to.</returns>
		public static PlayerStateDictionary GetDifference_Edits(PlayerStateDictionary from, PlayerStateDictionary to)
		{
			PlayerStateDictionary returnValue = new PlayerStateDictionary();

			foreach (KeyValuePair<string, string> pair in from.m_dictionary)
			{
				// Only keys present in both; the returned value is the new one from to.
				if (to.m_dictionary.ContainsKey(pair.Key) && !pair.Value.Equals(to.m_dictionary[pair.Key]))
				{
					returnValue.m_dictionary.Add(pair.Key, to.m_dictionary[pair.Key]);
				}
			}
			return returnValue;
		}
	}

	public class PlayerStateManager : MonoSingleton<PlayerStateManager>
	{
		public const string StateCreationTransactionName = "StateCreationTransactionName";
		public const string StateMigrationTransactionName = "StateMigrationTransactionName";
		/// <summary>
		/// Key in the save file for the player state.
		/// </summary>
		private const string PlayerStateBase = "PSM_BasePlayerState";
		/// <summary>
		/// Key in the save file for the version of the player state.
		/// </summary>
		private const string BaseVersion = "PSM_BaseVersion";
		/// <summary>
		/// Key in the save file for how many transactions are currently pending.
		/// </summary>
		private const string TransactionCount = "PSM_TransactionCount";
		/// <summary>
		/// Format string for each transaction.
		/// </summary>
		private const string TransactionName = "PSM_TransactionCount_{0}";

		// We treat the base temporal player state as the version the server knows about.
		// This gets updated when we sync with the server and lets us know how to align
		// the start of our transactions with the server conflict algorithm.
		private int m_basePlayerStateVersion;
		private PlayerStateDictionary m_conflictingDictionary;
		private int m_conflictingVersion;

		// Note that one of these will still have a base player state, but they are BOTH lazy evaluated
		// so they can be discarded or doubly applied like this.
		/// <summary>
		/// This dictionary represents the current state of the player's data.
		/// </summary>
		private PlayerStateDictionary m_currentDictionary = new PlayerStateDictionary();
		/// <summary>
		/// This dictionary represents player state data that has already posted to the server or does not need to be
		/// tracked by the server (like certain telemetry).
		/// </summary>
		private PlayerStateDictionary m_baseDictionary = new PlayerStateDictionary();

		/// <summary>
		/// All transactions that are recorded, but have not been applied to the server.
		/// </summary>
		private List<PlayerStateDataTransaction> m_transactions = new List<PlayerStateDataTransaction>();

		/// <summary>
		/// All transactions that have not been applied to the server yet.
		/// </summary>
		public PlayerStateDataTransaction[] PlayerStateDataTransactions
		{
			get
			{
				return m_transactions.ToArray();
			}
		}

		/// <summary>
		/// Convenience bool for knowing if there are anything to upload.
		/// </summary>
		public bool HasTransactionsPending
		{
			get
			{
				// A lone creation transaction does not count as pending upload.
				if (m_transactions.Count == 1 && m_transactions[0].TransactionName == StateCreationTransactionName)
				{
					return false;
				}
				return m_transactions.Count > 0;
			}
		}

		public bool IsInConflict
        {
			get
			{
				return m_conflictingDictionary != null;
			}
		}

		public PlayerStateDictionary CurrentDictionary
		{
			get
			{
				return m_currentDictionary;
			}
		}

		public PlayerStateDictionary ConflictDictionary
        {
			get
			{
				return m_conflictingDictionary;
			}
		}

		public PlayerStateDataTransaction[] GetPlayerStateDataTransactions(int maxTransactions)
		{
			// Guards against asking for more transactions than are queued; a negative
			// maxTransactions makes GetRange throw.
			int safeAmount = Math.Min(maxTransactions, m_transactions.Count);
			return m_transactions.GetRange(0, safeAmount).ToArray();
		}

		private void Start()
		{
			HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
			HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
		}

		/// <summary>
		/// Records a state change as a transaction.
		/// </summary>
		/// <param name="writer">Writer holding the transaction description and any special transaction data.</param>
		public void PostTransaction(PlayerStateWriter writer)
		{
			bool hasPurchaseInfo = (writer.IapData != null || writer.EventScoreData != null || writer.HiScoreData != null);

			// Transactions carrying purchase or score data are always recorded, even with no state
			// change.
			if (!hasPurchaseInfo)
			{
				// If this playerstatewriter doesn't have any special transaction data, we should make sure we're not creating
				// a transaction when the player state hasn't changed.
				PlayerStateDictionary preScan = PlayerStateDictionary.FromPlayerState(PlayerState.Instance);
				// Dry-run diff before WriteValuesToPlayerState so unchanged writes queue nothing.
				PlayerStateDataTransaction testTransaction = GenerateTransaction(writer.TransactionDescription, m_currentDictionary, preScan, false);
				if (testTransaction == null)
				{
					return;
				}
			}

			// Write all of the player stats to the player state.
			MonoSingleton<PlayerStats>.Instance.WriteValuesToPlayerState(writer);
			// We assume the playerstate represents the meta data,
			// so it is our job to snap a player state dictionary and
			// diff the two to create a transaction.
			PlayerStateDictionary currentStateDictionary = PlayerStateDictionary.FromPlayerState(PlayerState.Instance);
			PlayerStateDataTransaction transaction = GenerateTransaction(writer.TransactionDescription, m_currentDictionary, currentStateDictionary, hasPurchaseInfo);
			if (transaction != null)
			{
				transaction.IapInfo = writer.IapData;
				transaction.HiScore = writer.HiScoreData;
				transaction.EventScore = writer.EventScoreData;
				transaction.MessageClaim = writer.MessageClaim;

				// Fill out deltas
				transaction.RedStarRingsFreeDelta = writer.PlayerState.RedStarRingsFree - writer.InitialFreeRedStarRingCount;
				transaction.RedStarRingsPurchasedDelta = writer.PlayerState.RedStarRingsPurchased - writer.InitialPurchasedRedStarRingCount;
				transaction.GoldRingsDelta = writer.PlayerState.GoldRings - writer.InitialGoldRingCount;

				m_transactions.Add(transaction);
				// The snapshot becomes the baseline for the next diff only once the transaction is
				// queued.
				m_currentDictionary = currentStateDictionary;

				HLNetObjectMap map = new HLNetObjectMap();
				transaction.serialize(map);

				if (HLPropertyStore.CanSave)
				{
					HLPropertyStore.Save();
				}
			}
		}

		private PlayerStateDataTransaction GenerateTransaction(string description, PlayerStateDictionary from, PlayerStateDictionary to, bool createIfNoDiff)
		{
			// we assume the playerstate represents the meta data,
			// so it is our job to snap a player state dictionary and
			// diff the two to create a transaction.
			PlayerStateDictionary additions = PlayerStateDictionary.GetDifference_Additions(from, to);
			PlayerStateDictionary removals = PlayerStateDictionary.GetDifference_Removals(from, to);
			PlayerStateDictionary edits = PlayerStateDictionary.GetDifference_Edits(from, to);
			if (additions.HasContents() || removals.HasContents() || edits.HasContents() || createIfNoDiff)
			{
				return new PlayerStateDataTransaction()
				{
					ConflictLocalBaseVersion = - 1,
					Additions = PlayerStateDictionary.ToPlayerStateDataDictionary(additions),
					Removals = PlayerStateDictionary.ToPlayerStateDataDictionary(removals),
					Updates = PlayerStateDictionary.ToPlayerStateDataDictionary(edits),
					TransactionName = description
				};
			}
			return null;
        }

		public int GetInitialStateVersion()
        {
			return m_basePlayerStateVersion;
		}

		public void ResetPlayerState()
		{
			HLPropertyStore.Reset();

			HLPropertyStore.Save();

		}

		/// <summary>
		/// Saves specific transaction results on quit to ensure we don't revert to a previous value.
		/// </summary>
		private void OnApplicationQuit()
		{
			HLPropertyStore.Save();
		}

		public void OnSeverTransactionUploadComplete(int transactionCount, int newBaseVersion)
        {

			for (int i = 0; i < transactionCount; i++)
			{
				// Assumes transactionCount does not exceed the queue; uploaded transactions are
				// folded into the base in order.
				m_baseDictionary.ApplyTransaction(m_transactions[0]);
				m_transactions.RemoveAt(0);
			}
			m_basePlayerStateVersion = newBaseVersion;

			HLPropertyStore.Save();
		}

		public void OnConflict(PlayerStateDictionary conflictDictionary, int conflictingVersion)
        {
			m_conflictingDictionary = conflictDictionary;
			m_conflictingVersion = conflictingVersion;
		}

		public void OnDownloadedNewState(PlayerStateDictionary newPlayerState, int version)
		{
			m_basePlayerStateVersion = version;
			m_baseDictionary = (newPlayerState);
			// The current state is a clone so queued edits never alter the base.
			m_currentDictionary = m_baseDictionary.Clone() as PlayerStateDictionary;
			m_transactions.Clear();
			PlayerState.Submit(m_currentDictionary);

			// Changing the player state is a dangerous thing to do, it will change
			// the meta data that decides what the player has, so we should always
			// make sure to sync state as well.
			HLPropertyStore.Save();
		}

		public void ResolveConflictAcceptLocalVersion()
		{
			// If the client has picked the client version, we need to undo the effect of the normal transaction
			// accepted algorithm. If the client had virtual currency changed, and we took the conflict, it might
			// result in getting something for free, so we need to modify currency so it is not granted.
			string difference = string.Format("conflict: reverting from version {0} to {1}", m_basePlayerStateVersion, m_conflictingVersion);
			// Diffs from the cloud state to the local base, so the transaction turns the server
			// copy back into ours.
			PlayerStateDataTransaction revertTransaction = GenerateTransaction(difference, m_conflictingDictionary, m_baseDictionary, false);
			if (revertTransaction != null)
			{
				revertTransaction.ConflictLocalBaseVersion = m_basePlayerStateVersion;
				string conflictingRingsText = m_conflictingDictionary.ExtractData("Rings");
				string baseRingsText = m_baseDictionary.ExtractData("Rings");
				// Missing currency keys count as zero; a non-numeric value makes int.Parse throw.
				int conflictingRings = conflictingRingsText != string.Empty ? int.Parse(conflictingRingsText) : 0;
				int baseRings = baseRingsText != string.Empty ? int.Parse(baseRingsText) : 0;
				revertTransaction.GoldRingsDelta = baseRings - conflictingRings;

				string conflictingRedRingsFreeText = m_conflictingDictionary.ExtractData("RedStarRingsFree");
				string baseRedRingsFreeText = m_baseDictionary.ExtractData("RedStarRingsFree");
				int conflictingRedRingsFree = conflictingRedRingsFreeText != string.Empty ? int.Parse(conflictingRedRingsFreeText) : 0;
				int baseRedRingsFree = baseRedRingsFreeText != string.Empty ? int.Parse(baseRedRingsFreeText) : 0;
				revertTransaction.RedStarRingsFreeDelta = baseRedRingsFree - conflictingRedRingsFree;

				string conflictingRedRingsPurchasedText = m_conflictingDictionary.ExtractData("RedStarRingsPurchased");
				string baseRedRingsPurchasedText = m_baseDictionary.ExtractData("RedStarRingsPurchased");
				int conflictingRedRingsPurchased = conflictingRedRingsPurchasedText != string.Empty ? int.Parse(conflictingRedRingsPurchasedText) : 0;
				int baseRedRingsPurchased = baseRedRingsPurchasedText != string.Empty ? int.Parse(baseRedRingsPurchasedText) : 0;
				revertTransaction.RedStarRingsPurchasedDelta = baseRedRingsPurchased - conflictingRedRingsPurchased;

				// Inserted first so the server applies the revert before any local transactions
				// queued after it.
				m_transactions.Insert(0, revertTransaction);
			}

			// If we select the client version, the base player state needs to be
			// the conflicting one, because the server is designed to prefer us because
			// we have the version it knows to be valid. It will exactly replace our state.
			// NOTE: IAP and High Score information is not stubbed in the revert transaction; the server
			// accepts edge cased transactions that don't have differences.
			m_basePlayerStateVersion = m_conflictingVersion;
			m_baseDictionary = m_conflictingDictionary;
			m_conflictingDictionary = null;
			HLPropertyStore.Save();

		}

		public void ResolveConflictAcceptServerVersion()
		{
			// Clears the transaction queue and resubmits the cloud state to the game.
			OnDownloadedNewState(m_conflictingDictionary, m_conflictingVersion);
			m_conflictingDictionary = null;
			HLPropertyStore.Save();
		}

		// This is horribly kludged together with the way
		// the ftue system works.
		// Returns true if it auto resolved.
		public bool AutoResolveConflict()
		{
			// Before this tutorial phase is complete the cloud copy always wins without asking the
			// player.
			if (!FTUE.FTUEManager.Instance.IsPhaseComplete(FTUE.FTUEManager.Phase.FTUE_Run_With_Second_Character))
			{
				ResolveConflictAcceptServerVersion();
				return true;
			}
			return false;
		}
		#region HL Lifetime event receptors
		private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
		{
			HLNetObjectMap map = new HLNetObjectMap();
			PlayerStateDictionary.ToPlayerStateDataDictionary(m_baseDictionary).serialize(map);
			propertyList.AddProperty(PlayerStateBase, HLNetJSONSerializer.Encode(map));
			propertyList.AddProperty(BaseVersion, m_basePlayerStateVersion);
			// The count is written so load knows how many numbered transaction keys to read.
			propertyList.AddProperty(TransactionCount, m_transactions.Count);
			for (int i = 0; i < m_transactions.Count; i++)
			{
				PlayerStateDataTransaction transaction = m_transactions[i];
				HLNetObjectMap transactionMap = new HLNetObjectMap();
				transaction.serialize(transactionMap);
				string transactionValue = HLNetJSONSerializer.Encode(transactionMap);
				string transactionKey = string.Format(TransactionName, i.ToString());
				propertyList.AddProperty(transactionKey, transactionValue);
			}
		}

		private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
		{
			if (propertyList.PropertyValid(PlayerStateBase))
			{
				string playerStateValue = propertyList.AsString(PlayerStateBase);
				HLNetObjectMap playerStateMap = HLNetJSONSerializer.Decode<HLNetObjectMap>(playerStateValue);
				PlayerStateDataPairArray encodedBase = new PlayerStateDataPairArray();
				bool success = playerStateMap != null && encodedBase.deserialize(playerStateMap);
				if (!success)
				{
					// We couldn't decode the player state. Reset state to default.
					m_baseDictionary = new PlayerStateDictionary();
					m_currentDictionary = m_baseDictionary.Clone() as PlayerStateDictionary;
					m_basePlayerStateVersion = 0;
					m_transactions.Clear();
					PlayerState.Submit(m_baseDictionary);
					return;
				}
				m_baseDictionary = PlayerStateDictionary.FromPlayerStateDataDictionary(encodedBase);

			}
			else
			{
				// The player state doesn't exist on disk. (first time run?)
				m_baseDictionary = new PlayerStateDictionary();
			}
			if (propertyList.PropertyValid(BaseVersion))
			{
				m_basePlayerStateVersion = propertyList.AsInt(BaseVersion);
			}
			else
			{
				m_basePlayerStateVersion = 0;
			}

			m_transactions.Clear();
			// Transactions are replayed on a clone of the base in saved order to rebuild the
			// current state.
			int transactionCount = propertyList.AsInt(TransactionCount);
			for (int i = 0; i < transactionCount; i++)
			{
				string transactionKey = string.Format(TransactionName, i.ToString());
				string transactionValue = propertyList.AsString(transactionKey);
				HLNetObjectMap transactionObjectMap = HLNetJSONSerializer.Decode<HLNetObjectMap>(transactionValue);
				PlayerStateDataTransaction transaction = PlayerStateDataTransaction.fromObject(transactionObjectMap);
				m_transactions.Add(transaction);

			}
			m_currentDictionary = m_baseDictionary.Clone() as PlayerStateDictionary;
			for (int i = 0; i < m_transactions.Count; i++)
			{
				m_currentDictionary.ApplyTransaction(m_transactions[i]);
			}

			// If the rebuilt state cannot be applied, the whole save is wiped.
			if (!PlayerState.Submit(m_currentDictionary))
			{
				// The saved state could not be applied. Reset the game...
				DebugClearEntirePlayerState();
			}
		}
		#endregion


		/// <summary>
		/// !!!DEBUGGING ONLY!!!
		/// This resets all player state that is persisted on the device. This
		/// should only be called for debugging development of a new feature that involves
		/// the save state or if we need to quickly boot players to a clean state.
		/// </summary>
		public void DebugClearEntirePlayerState()
		{
			StartCoroutine(ScheduleReset());
		}

		private IEnumerator ScheduleReset()
		{
			// Poll for the HLPropertyStore not being in the process of saving to disk.
			while (!HLPropertyStore.CanSave)
			{
				yield return null;
			}
			HLPropertyStore.DebugWipeSaveFile();
			HLPropertyStore.Reset();
			// Add gold to starting amount
			Vendor.RewardContext context = new Vendor.RewardContext("GoldRing");
			using (PlayerStateWriter writer = new PlayerStateWriter("Debug reset"))
			{
				Vendor.Instance.RewardContent(context, writer, null, "DebugReset");
			}
			
			ServerDispatch.Instance.DebugAutoSelectDeviceInConflict();
			Track.TracksManager.Instance.ResetTrack(0, null, true);
		}

		public void Update()
        {
			HLPropertyStore.ResetState();
		}
	}
}
