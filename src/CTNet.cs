/*
 * Holds the client state shared by every server call (the auth token, the local player id and a
 * compression flag) and builds the POST and GET requests that the per-endpoint senders use. It
 * also writes debug copies of JSON traffic to files under Application.persistentDataPath, and
 * every logging method returns at once in Distribution builds. InitLogJSON truncates the log and
 * creates the json directory, so it belongs before LogJSON and RecordJSON. RecordJSON writes into
 * that directory, and every logging failure is swallowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

class CTNet
{   
	/// <summary>
	/// Result codes the server puts in the "status" field of a response. Senders compare the field
	/// against OK and pass any other value to their callback unchanged. No value 8 is defined here.
	/// </summary>
	public class Status
	{
		public const int OK = 0; 
		public const int BadHandshake = 1; 
		public const int NotEnoughCurrency = 2; 
		public const int UnsupportedVersion = 3; 
		public const int PlayerStateConflict = 4; 
		public const int NotFound = 5; 
		public const int ClaimedByMe = 6; 
		public const int ClaimedByOther = 7; 
		public const int ServerBusy = 9; 
		private const int first = 0;
	}


	public  const Int32         Version                                 = 22;
	
	private static string       m_authenticationToken                   = null;
	/// <summary>
	/// Starts at -1 until something assigns a player id.
	/// </summary>
	private static long         m_localPlayerId                         = -1;
	private static bool         m_useClientCompression                  = true;
	/// <summary>
	/// The leading slash is needed because the name is concatenated straight onto
	/// persistentDataPath with no separator.
	/// </summary>
	private static string		m_dumpFile								= "/ctnet_log.txt";

	/// <summary>
	/// Read on each access. Senders append names such as "CheckName.hl" directly, so any path
	/// separator must come from this value.
	/// </summary>
	public static string BaseURL
	{
		get
		{
			return ServerURLs.MainServer;
		}
	}

	public static string AuthenticationToken
	{
		get { return m_authenticationToken; }
		set { m_authenticationToken = value; }
	}
	
	public static long LocalPlayerId
	{
		get { return m_localPlayerId; }
		set { m_localPlayerId = value; }
	}
	
	/// <summary>
	/// Only tests for null. A token counts as logged in as soon as any non-null value is assigned,
	/// with no check against the server.
	/// </summary>
	public static bool IsLoggedIn
	{
		get { return (m_authenticationToken != null); }
	}
	
	public static bool UseClientCompression
	{
		get { return m_useClientCompression; }
		set
		{ 
			m_useClientCompression = value;
		}
	}
	
	//==========================================================
	public static void InitLogJSON()
	{
		// The early return skips both the log truncation and the json directory creation in
		// Distribution builds.
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try 
		{
			string file = Application.persistentDataPath + m_dumpFile;
			// Passing false overwrites the file, so each call starts a fresh log.
			using (StreamWriter sw = new StreamWriter(file, false))
			{
				sw.WriteLine("Log started at " + DateTime.Now.ToLongTimeString());
				sw.WriteLine("BaseURL: " + ServerURLs.MainServer);
				sw.Close();
			}

			// RecordJSON writes into this directory and depends on it existing.
			string jsondir = Application.persistentDataPath + "/json/";
			if (!Directory.Exists(jsondir))
			{
				Directory.CreateDirectory(jsondir);
			}


		} catch(Exception) { }
	}
	//==========================================================
	
	//==========================================================
	public static void LogJSON(string Op, string jsonText)
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try 
		{
			string file = Application.persistentDataPath + m_dumpFile;
			using (StreamWriter sw = new StreamWriter(file, true))
			{
				string s = "[" + Op + "] ";
				// The banner of '=' is shortened by the prefix length so each header lines up. For
				// Op "X" the prefix "[X] " is 4 characters, so 4 '=' are dropped. A prefix longer
				// than the banner makes Substring throw, and the catch then drops the whole entry.
				sw.WriteLine("\n" + s + ("=========================================================================".Substring(s.Length)));
				sw.WriteLine(jsonText);
				sw.Close();
			}
		} catch(Exception) { }
	}
	//==========================================================
	public static void RecordJSON(string requestName, string jsonText)
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return;
		}
		try 
		{
			// One file per request name, opened with overwrite, so only the latest payload of each
			// request is kept.
			string file = Application.persistentDataPath + "/json/" + requestName + ".json";
			using (StreamWriter sw = new StreamWriter(file, false))
			{
				sw.WriteLine(jsonText);
				sw.Close();
			}
		} catch(Exception) { }
	}
	//==========================================================

	//==========================================================
	public static string GetLogFileAsWholeString()
	{
		if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Distribution)
		{
			return "Use BUILD_DEVELOPMENT";
		}
		string file = Application.persistentDataPath + m_dumpFile;
		// Unlike the writers, this is not wrapped in try. File.OpenText throws if the log file
		// does not exist.
		using (TextReader r = File.OpenText(file))
		{
			return r.ReadToEnd();
		}
	}
	//==========================================================

	
	//==========================================================
	public static HLNetHTTPRequest CreatePostRequest(string url, string jsonString, bool authHeader)
	{
		bool useCompress;
		// The length is taken before Encode replaces the string, so HL-Ctrl carries the
		// uncompressed length.
		Int32 jsonLength = jsonString.Length;
		jsonString = HLNetCrypto.Encode(jsonString, out useCompress);

		Dictionary<string, string> headers = new Dictionary<string, string>();

		if (authHeader)
		{
			headers["HL-Auth"] = AuthenticationToken;
		}
		// Whether the length header is sent depends only on the flag Encode returns, not on
		// UseClientCompression.
		if (useCompress)
		{
			headers["HL-Ctrl"] = jsonLength.ToString();
		}

		return HLNetHTTPRequest.CreatePostRequest(url, jsonString, headers);
	}
	//==========================================================
	
	//==========================================================
	public static HLNetHTTPRequest CreateGetRequest(string url)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		// GET requests always carry the token. POST requests carry it only when authHeader is
		// true.
		headers["HL-Auth"] = AuthenticationToken;

		return HLNetHTTPRequest.CreateGetRequest(url, headers);
	}
	//==========================================================


}
