using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;
using static ABTesting;

/// <summary>
/// Encrypt and decrypt share one key and IV, so a file only round-trips when both sides use the
/// same values.
/// </summary>
public static class ABFileParser
{
	public static byte[] Key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
	public static byte[] InitialisationVector = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");

	//! Decrypts a string using AES. The string must have been encrypted with
	//! EncryptABTest.
	/*!
	 * \param ciphertext The encrypted A/B Test string
	 * \return The decrypted ciphertext
	 */
	public static string DecryptABTest(byte[] ciphertext)
	{
		string plaintext = null;

		// Create an AesManaged object with the specified key and IV.
		using (AesManaged aesAlg = new AesManaged())
		{
			// The block size goes first: setting it afterwards would replace the IV with a random
			// one.
			aesAlg.BlockSize = 128;
			aesAlg.Key = Key;
			aesAlg.IV = InitialisationVector;

			// These settings must match EncryptABTest exactly, or decryption throws or returns
			// garbage.
			aesAlg.Mode = CipherMode.CBC;
			aesAlg.Padding = PaddingMode.PKCS7;

			// Create a decryptor to perform the stream transform.
			ICryptoTransform decryptor = aesAlg.CreateDecryptor();
			
			// Decrypt the bytes.
			plaintext = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(ciphertext, 0, ciphertext.Length));
		}

		return plaintext;
	}
	
	//! Encrypts an A/B Test file string
	/*!
	 * \param abtest The plaintext 
	 * \return The ciphertext
	 */
	public static byte[] EncryptABTest(string abtest)
	{
		byte[] ciphertext = null;
		
		using (AesManaged aesAlg = new AesManaged())
		{
			aesAlg.BlockSize = 128;
			aesAlg.Key = Key;
			aesAlg.IV = InitialisationVector;
			
			aesAlg.Mode = CipherMode.CBC;
			aesAlg.Padding = PaddingMode.PKCS7;
			
			// Encrypt the string to an array of bytes.
			ICryptoTransform encryptor = aesAlg.CreateEncryptor();
			byte[] plaintext = Encoding.UTF8.GetBytes(abtest);
			ciphertext = encryptor.TransformFinalBlock(plaintext, 0, plaintext.Length);
		}

		return ciphertext;
	}

	//! Decrypts A/B Test File and Parses it.
	/*!
	 * \param file The A/B Test file (as a byte array).
	 * \return The ABObject information stored inside the A/B Test file.
	 */
	public static ABTesting.ABObject[] ParseABTestFile(byte[] file)
	{
		// Any failure, whether decryption, a cast or a date parse, yields null rather than a
		// partial array.
		try
		{
			string decryptedFileData = DecryptABTest(file);
			if (String.IsNullOrEmpty(decryptedFileData))
			{
				return null;
			}
			return ParseUnencryptedABTestFile(decryptedFileData); 
		}
		catch (Exception)
		{
			return null;
		}
	}

	//! Parses an unencrypted A/B Test file and converts it into an array of objects
	/*!
	 * \param abTestFile The unencrypted A/B Test file, in JSON format
	 * \return The A/B Test objects.
	 */
	public static ABTesting.ABObject[] ParseUnencryptedABTestFile(string abTestFile)
	{
		List<ABTesting.ABObject> objects = new List<ABTesting.ABObject>();
		
		// A null decode yields an empty array, not null, unlike ParseABTestFile.
		HLNetObjectMap objectData = HLNetJSONSerializer.Decode<HLNetObjectMap>(abTestFile);
		if (objectData == null)
		{
			return objects.ToArray();
		}

		foreach (DictionaryEntry objectTypeKVPair in objectData)
		{
			// Each top-level key is an object type, and its value maps ids to components; the id
			// keys themselves are discarded.
			ABObject obj = new ABObject((string)objectTypeKVPair.Key);
			objects.Add(obj);
			
			HLNetObjectMap id = (HLNetObjectMap)objectTypeKVPair.Value;
			foreach (DictionaryEntry idKVPair in id)
			{
				ABComponent comp = new ABComponent();
				obj.m_components.Add(comp);

				HLNetObjectMap componentData = (HLNetObjectMap)idKVPair.Value;
				foreach(DictionaryEntry field in componentData)
				{
					string fieldName = (string)field.Key;
					if (fieldName == "component_type")
					{
						comp.m_componentType = (string)field.Value;
					}
					else if (fieldName == "component_index")
					{
						// JSON numbers decode as long, so unboxing straight to int would throw.
						comp.m_componentIndex = (int)(long)field.Value;
					}
					else
					{
						// Every field other than the two reserved names must be a map with a
						// "value" entry.
						HLNetObjectMap variableInfo = (HLNetObjectMap)field.Value;
						
						string val = (string)variableInfo["value"];
						DateTime? endTime = null;
						if(variableInfo.ContainsKey("endTime"))
						{
							// The format is day first, e.g. "05/03/2024 14:30" means 5 March; any
							// other layout throws.
							endTime = DateTime.ParseExact((string)variableInfo["endTime"], "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
						}	
						
						string expiredValue = null;
						if(variableInfo.ContainsKey("expiredValue"))
						{
							expiredValue = (string)variableInfo["expiredValue"];
						}
						comp.m_properties.Add(new PropertyOverride(fieldName, val, endTime, expiredValue));
					}
				}
			}
		}

		return objects.ToArray();
	}
}
