using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The device's save file: one file named after Key under Application.persistentDataPath.
/// Load reads it and hands its values to the listeners of "OnPropertyStoreLoad"; Save asks the
/// listeners of "OnPropertyStoreSave" to fill an empty HLPropertyList and writes that list as the
/// whole file. The file starts with the ClientVersion it was written by: a file of another
/// version is not loaded, so the profile starts anew.
/// </summary>
public static class HLPropertyStore
{
	const string VersionPrefix = "HLPropertyStore ";

	static bool s_loaded;
	static bool s_saving;

	public static string Key { get; set; } = "HLPropertyStore";

	public static int ClientVersion { get; set; } = Version.PlayerStateVersion;

	/// <summary>
	/// False until every listener has loaded (so a save can't write defaults over values not yet
	/// read) and while a save is being written.
	/// </summary>
	public static bool CanSave
	{
		get { return s_loaded && !s_saving; }
	}

	static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, Key); }
	}

	public static void Load()
	{
		HLPropertyList propertyList = new HLPropertyList();
		string path = FilePath;
		if (File.Exists(path))
		{
			string[] lines = File.ReadAllLines(path, Encoding.UTF8);
			if (lines.Length > 0 && lines[0] == VersionPrefix + ClientVersion)
			{
				for (int i = 1; i < lines.Length; i++)
				{
					int tab = lines[i].IndexOf('\t');
					if (tab > 0)
					{
						propertyList.AddProperty(Unescape(lines[i].Substring(0, tab)), Unescape(lines[i].Substring(tab + 1)));
					}
				}
			}
			else
			{
				Debug.LogWarning("HLPropertyStore: save file of another version ignored");
			}
		}
		HLEventDispatch.GenerateEvent("OnPropertyStoreLoad", propertyList);
		s_loaded = true;
	}

	public static void Save()
	{
		if (!CanSave)
		{
			return;
		}
		s_saving = true;
		HLPropertyList propertyList = new HLPropertyList();
		HLEventDispatch.GenerateEvent("OnPropertyStoreSave", propertyList);

		StringBuilder text = new StringBuilder();
		text.Append(VersionPrefix).Append(ClientVersion).Append('\n');
		foreach (KeyValuePair<string, string> property in propertyList.Properties)
		{
			text.Append(Escape(property.Key)).Append('\t').Append(Escape(property.Value)).Append('\n');
		}
		string path = FilePath;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		// Written aside and moved over the old file, so a failed write leaves the last save whole.
		File.WriteAllText(path + ".tmp", text.ToString(), Encoding.UTF8);
		File.Move(path + ".tmp", path, true);
		s_saving = false;
	}

	/// <summary>
	/// Hands every listener an empty list, as on a first start, so each takes its defaults.
	/// </summary>
	public static void Reset()
	{
		s_loaded = true;
		HLEventDispatch.GenerateEvent("OnPropertyStoreLoad", new HLPropertyList());
	}

	/// <summary>
	/// Called each frame: a save that threw while writing is given up, so saving can go on.
	/// </summary>
	public static void ResetState()
	{
		s_saving = false;
	}

	public static void DebugWipeSaveFile()
	{
		if (File.Exists(FilePath))
		{
			File.Delete(FilePath);
		}
	}

	public static string GetSaveFileAsWholeString()
	{
		return File.Exists(FilePath) ? File.ReadAllText(FilePath, Encoding.UTF8) : string.Empty;
	}

	static string Escape(string value)
	{
		return value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
	}

	static string Unescape(string value)
	{
		StringBuilder result = new StringBuilder(value.Length);
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c == '\\' && i + 1 < value.Length)
			{
				char next = value[++i];
				c = next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next;
			}
			result.Append(c);
		}
		return result.ToString();
	}
}
