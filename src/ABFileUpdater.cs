/*
 * Loads A/B override data and hands it to ABTesting, then reapplies the overrides when an expiry
 * time passes. RequestFileFromServer downloads "<baseURL><cohort>.json", caches the raw bytes
 * under the persistent data path, parses them and passes the result to ABTesting.SetOverrides.
 * With no cohort, or on a download error, it loads the cached copy instead. The next expiry time
 * that ABTesting returns is kept in a static field, and Update compares it with HLTime every
 * frame.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System;

public class ABFileUpdater : MonoSingleton<ABFileUpdater>
{
    private const string FileName = "LocalABTest";

    [SerializeField] private string m_localOverrideFile;

    public static bool IsUpToDate { get; private set; }

    /// <summary>
    /// Null means there is nothing to reapply. It is replaced by the result of each SetOverrides or
    /// ApplyAllOverrides call.
    /// </summary>
    private static DateTime? s_timeToUpdate = null;

    public static IEnumerator RequestFileFromServer(string baseURL, string cohort)
    {
        string serverFileLocation = baseURL + cohort + ".json";
        // Spaces are escaped so that a cohort name containing spaces still forms a valid URL.
        serverFileLocation = serverFileLocation.Replace(" ", "%20");
        if (string.IsNullOrEmpty(cohort))
        {
            MonoSingleton<ABFileUpdater>.Instance.GetLocalABFile();
        }
        else
        {
            WWW fileDownloadRequest = new WWW(serverFileLocation);
            yield return fileDownloadRequest;
                    
            if (fileDownloadRequest.error != null)
            {
                MonoSingleton<ABFileUpdater>.Instance.GetLocalABFile();
            }
            else
            {
                string FilePath = string.Format("{0}/{1}", Application.persistentDataPath, FileName);
                File.WriteAllBytes(FilePath, fileDownloadRequest.bytes);
                ABTesting.ABObject[] overrides = ABFileParser.ParseABTestFile(fileDownloadRequest.bytes);
                s_timeToUpdate = ABTesting.SetOverrides(overrides);
                // Set only after a successful download, not when the cached copy is used.
                IsUpToDate = true;
            }
        }
    }

    private void GetLocalABFile()
    {
        string FilePath = string.Format("{0}/{1}", Application.persistentDataPath, FileName);
        if (File.Exists(FilePath))
        {
            byte[] fileRawData = File.ReadAllBytes(FilePath);
            s_timeToUpdate = ABTesting.SetOverrides(ABFileParser.ParseABTestFile(fileRawData));
        }
        else
        {
            // With no cached file the loaded overrides are cleared, and the stored expiry time is
            // left as it was.
            ABTesting.SetOverrides(null);
        }
    }

    private void Update()
    {
        if (s_timeToUpdate != null)
        {
            // Once the expiry has passed, reapplying makes expired overrides switch to their
            // expired values and returns the next expiry, or null.
            TimeSpan timeDiff = s_timeToUpdate.Value - HLTime.GetCurrentTime().CurrentTime; 
            if (timeDiff.TotalSeconds <= 0)
            {
                s_timeToUpdate = ABTesting.ApplyAllOverrides();
            }
        }
    }
}
