/*
 * Tracks which version of each downloadable resource bundle is in use, works out where each bundle
 * comes from (the package, the device cache, or a download) and opens it, and writes the chosen
 * CRCs to an XML status file. Start loads or creates that status; ManageCatalog then loads the
 * packaged catalog and, when a CRC is set, an override catalog, marks the manager ready, and loads
 * the common bundles. After that, ManageAssetBundles polls the catalog and fetches newer versions
 * ahead of time into m_assetBundleUpgrades. Callers get AssetBundleHandle objects from
 * LoadAssetBundle. PrepareBundleAndDependancies resolves the required bundle first, PrepareBundle
 * picks the source, and Load/TryLoad open the bundle and record its CRC. UpdateToLatest swaps a
 * pending upgrade into a ref that is already in use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// All state is static and shared; the singleton Instance is used to host the coroutines and to
/// gate IsReady.
/// </summary>
public class AssetBundleManager : MonoSingleton<AssetBundleManager>
{
    /// ----------------------------------------------
    /// AssetBundle Manager
    /// 
    /// Initialization
    ///     The catalog lists the AssetBundle Resources along with their CRCs.
    ///     A local catalog ships with the game; an override catalog is loaded when the
    ///     checksum field (read as a base 16 int) names a newer catalog.
    ///    
    ///     An Xml Status File is stored locally on the device which stores the CRC of each
    ///     bundle that was last loaded.
    ///     
    ///     As Assets are requested, the AssetManager first loads the AssetBundle Resource
    ///     for this given asset and then loads the requested asset from the bundle.
    ///     
    ///     Bundles embedded in the package are read from the streaming assets; all others are
    ///     downloaded into the cache. Newer versions that become available while a bundle is in use
    ///     are kept as upgrades until UpdateToLatest is called.
    ///     

    /// The device path from which we read and write the status file.
    static readonly string AssetBundleStatusFileName = "AssetBundles.xml";

    /// The device path from which we read/write the asset bundles
    static readonly string AssetBundleResourcePath = @"/AssetBundles";

    /// Contents of the AssetBundleManager's Asset Manifest
    static Dictionary<string, AssetBundleRef> m_assetBundleContents = new Dictionary<string, AssetBundleRef>();

    /// Upgrade assets available, but not currently being used.
    static Dictionary<string, AssetBundleRef> m_assetBundleUpgrades = new Dictionary<string, AssetBundleRef>();

    /// Current checksum
    [SerializeField]
    string m_androidChecksum = String.Empty;
    [SerializeField]
    string m_iosChecksum = String.Empty;

    /// <summary>
    /// Persisted map from bundle name to the CRC last loaded on this device. A package-sourced
    /// bundle is recorded as 0, and so is the catalog when no override applies. It must be set
    /// before ManageCatalog reads it, which Start guarantees.
    /// </summary>
    static AssetBundleDownloadStatus m_assetBundlesDownloadStatus = null;
    /// <summary>
    /// Catalog read from streaming assets; GetCurrentCatalog uses it whenever no override catalog
    /// is set.
    /// </summary>
    static AssetBundleCatalog m_localCatalog = null;
    /// <summary>
    /// Catalog taken from a "catalog" bundle chosen by the checksum; it takes priority over the
    /// local catalog once set.
    /// </summary>
    static AssetBundleCatalog m_overrideCatalog = null;
    /// <summary>
    /// Set once ManageCatalog has settled on a catalog, even if the override failed to load.
    /// </summary>
    static bool m_isReady = false;

    /// <summary>
    /// Names of the bundle files shipped in the package; PrepareBundle matches CacheFileName
    /// against it to pick the Package source.
    /// </summary>
    static ResourceList m_embeddedBundles = null;

    /// <summary>
    /// Returns the live dictionary itself, so changes made through it affect the manager's own
    /// bookkeeping.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, AssetBundleManager.AssetBundleRef> Contents
    {
        get
        {
            return AssetBundleManager.m_assetBundleContents;
        }
    }

    public static bool IsReady
    {
        get
        {
            // False until Start has run ManageCatalog far enough to set m_isReady, and while no
            // Instance exists.
            return (AssetBundleManager.Instance != null) && AssetBundleManager.m_isReady;
        }
    }

    /// ----------------------------------------------
    /// Asset Bundle Ref Class

    /// <summary>
    /// Encapsulates an asset bundle.
    /// </summary>
    public class AssetBundleRef
    {
        /// <summary>
        /// Indicate the source loading the asset.
        /// </summary>
        public enum LoadSource
        {
            /// <summary>
            /// Stays Unknown until PrepareBundle finds the bundle in the package or cache or
            /// downloads it; IsReady treats Unknown as not ready.
            /// </summary>
            Unknown = 0,

            Package,

            Cache
        }

        public bool m_loadInProgress = true;

        public AssetBundle m_assetBundle;

        public int m_version;
        /// <summary>
        /// CRC of the version this ref targets; its hex form is appended to the file name, so each
        /// CRC gets its own file and URL.
        /// </summary>
        public int m_crc;

        public string m_url;
        public string m_assetBundleName;

        /// <summary>
        /// True when m_crc matched the catalog at preparation time; SetOverrideCatalog can clear it
        /// later, and nothing shown sets it back except a new preparation.
        /// </summary>
        public bool m_isLatest;
        public bool m_errorOccurred;
        public bool m_isCommon;

        /// <summary>
        /// Non-null only while TryLoad has a request in flight; a second TryLoad on the same ref
        /// polls until it is cleared instead of opening the file twice.
        /// </summary>
        public WWW m_www;

        public LoadSource m_loadSource;

        /// <summary>
        /// Bundle that must be prepared and loaded before this one; the chain is followed
        /// recursively by IsReady, IsLatest, TryLoad, Unload and SnapshotVersion.
        /// </summary>
        public AssetBundleRef m_requiredBundleRef;
        /// <summary>
        /// CRC the required bundle had when this bundle was opened, compared by RequiresReload to
        /// detect that the dependency has since changed.
        /// </summary>
        public int m_requiredBundleLoadedCRC;

        /// <summary>
        /// Constructor
        /// </summary>
        public AssetBundleRef(string assetName)
        {
            m_assetBundleName = assetName;
            m_version = 1;
            m_crc = 0;
            m_isLatest = true;
            m_loadInProgress = false;
            m_errorOccurred = false;
            m_loadSource = LoadSource.Unknown;
            m_www = null;
        }

        /// <summary>
        /// Returns Full Resource Path with its crc
        /// </summary>
        public string ResourcePath
        {
            get
            {
                // Name plus uppercase hex CRC with no separator, e.g. bundle "ui" with CRC 255
                // gives "uiFF".
                string file = string.Format("{0}{1}", m_assetBundleName, m_crc.ToString("X"));
                string path = string.Format("{0}/{1}.unity3d", Application.streamingAssetsPath + AssetBundleResourcePath, file);
                return path;
            }
        }

        /// <summary>
        /// Returns path with respec to persistent data
        /// </summary>
        public string CachePath
        {
            get
            {
                // Combines the persistent data folder with the same name-plus-CRC file name that
                // PrepareBundle uses for the server URL.
                string path = string.Format("{0}/{1}", Application.persistentDataPath, CacheFileName);
                return path;
            }
        }

        public string CacheFileName
        {
            get
            {
                string file = string.Format("{0}{1}.unity3d", m_assetBundleName, m_crc.ToString("X"));
                return file;
            }
        }

        /// <summary>
        /// Copy bundle reference from one to another
        /// </summary>
        public void Copy(AssetBundleRef assetBundleRef)
        {
            // m_requiredBundleRef and m_isCommon are not copied, so the target keeps its own
            // dependency link and common flag.
            m_assetBundle = assetBundleRef.m_assetBundle;
            m_assetBundleName = assetBundleRef.m_assetBundleName;
            m_version = assetBundleRef.m_version;
            m_crc = assetBundleRef.m_crc;
            m_url = assetBundleRef.m_url;
            m_isLatest = assetBundleRef.m_isLatest;
            m_loadInProgress = assetBundleRef.m_loadInProgress;
            m_errorOccurred = assetBundleRef.m_errorOccurred;
            m_requiredBundleLoadedCRC = assetBundleRef.m_requiredBundleLoadedCRC;
            m_loadSource = assetBundleRef.m_loadSource;
            m_www = assetBundleRef.m_www;
        }

        public bool IsRequiredBundleReady
        {
            get
            {
                // A missing dependency counts as ready; otherwise readiness is checked down the
                // whole dependency chain.
                return (m_requiredBundleRef == null) || m_requiredBundleRef.IsReady;
            }
        }

        /// <summary>
        /// Determines if the bundle has successfully being loaded
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Requires a resolved source, no error, and a ready dependency chain; being opened
                // (IsLoaded) is not required.
                return (m_loadSource != LoadSource.Unknown) && !m_errorOccurred && IsRequiredBundleReady;
            }
        }

        /// <summary>
        /// Determines if the latest version of this and all required bundles have been successfully loaded
        /// </summary>
        public bool IsLatest
        {
            get
            {
                // A bundle opened against an older dependency CRC is never latest, even if its own
                // CRC matches.
                if (RequiresReload)
                {
                    return false;
                }

                if (m_isLatest)
                {
                    if (m_requiredBundleRef != null)
                    {
                        return m_requiredBundleRef.IsLatest;
                    }

                    return true;
                }
                return false;
            }
        }

        public bool IsLatestPending
        {
            get
            {
                if (!IsLatest)
                {
                    // Not latest, but something newer is in reach: either this bundle is current
                    // and only its dependency lags, an upgrade is queued, or it needs reopening.
                    // Example: own CRC current, dependency has a queued upgrade, so this returns
                    // true through the dependency's IsLatestPending.
                    if (m_isLatest || AssetBundleManager.m_assetBundleUpgrades.ContainsKey(m_assetBundleName) || RequiresReload)
                    {
                        if (m_requiredBundleRef != null)
                        {
                            return (m_requiredBundleRef.IsLatest || m_requiredBundleRef.IsLatestPending);
                        }
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determine if the AssetBundle has been loaded successfully
        /// </summary>
        public bool IsLoaded
        {
            get { return m_assetBundle != null; }
        }

        public bool RequiresReload
        {
            get
            {
                // Only an opened bundle with a dependency can need reloading, and only when the
                // dependency's CRC differs from the one recorded at open time.
                return IsLoaded && (m_requiredBundleRef != null) && (m_requiredBundleRef.m_crc != m_requiredBundleLoadedCRC);
            }
        }
    }

    /// <summary>
    /// With the Conditional attribute, calls to Log are dropped at compile time unless
    /// DEBUG_BUNDLES is defined, and the body is empty anyway.
    /// </summary>
    [Conditional("DEBUG_BUNDLES")]
    public static void Log(object message)
    {
    }

    /// ----------------------------------------------
    /// Mono Behaviour methods

    /// <summary>
    /// Startup
    /// </summary>
    void Start()
    {
        // Load the file
        if (!Load())
        {
            // A new empty status is created and saved so that later lookups and
            // SetDownloadedBundleCRC calls have an object to work on and the next launch finds a
            // file.
            m_assetBundlesDownloadStatus = new AssetBundleDownloadStatus();

            // No previous status file, so download all asset bundles
            Save();
        }

        // Started only after the status exists, because ManageCatalog reads it on its first line.
        StartCoroutine(ManageCatalog());
    }

    /// <summary>
    /// Read the AssetBundleStatus File from disk storage
    /// </summary>
    static bool Load()
    {
        // Loaded before the file check so the embedded list is set even when there is no status
        // file.
        m_embeddedBundles = Resources.Load<ResourceList>("AssetBundles/resourcelist");

        string path = Path.Combine(Application.persistentDataPath, AssetBundleStatusFileName);

        // If this file does not exist, return false to indicate the need to refresh the bundle
        if (File.Exists(path))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AssetBundleDownloadStatus));
            FileStream stream = new FileStream(path, FileMode.Open);
            m_assetBundlesDownloadStatus = serializer.Deserialize(stream) as AssetBundleDownloadStatus;
            stream.Close();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Save the AssetBundleStatus to disk storage
    /// </summary>
    static void Save()
    {
        string path = Path.Combine(Application.persistentDataPath, AssetBundleStatusFileName);

        XmlSerializer serializer = new XmlSerializer(typeof(AssetBundleDownloadStatus));
        // FileMode.Create truncates any previous status file before the new XML is written.
        FileStream stream = new FileStream(path, FileMode.Create);
        serializer.Serialize(stream, m_assetBundlesDownloadStatus);
        stream.Close();
    }

    /// ------------------------------------------
    /// Asset Bundle Managment

    IEnumerator ManageCatalog()
    {
        // A stored catalog CRC of 0 means no override catalog is in use, and the local catalog
        // alone is used.
        int requiredCRCVersion = m_assetBundlesDownloadStatus.GetCRCForBundle("catalog");
        int loadedVersion = -1;
        yield return StartCoroutine(LoadLocalCatalog());

        if (requiredCRCVersion == 0)
        {
            loadedVersion = 0;
        }
        else
        {
            var assetBundleRef = new AssetBundleRef("catalog");
            // The first attempt passes localCheckOnly true, so only a packaged or already cached
            // override is used and startup never waits on a download.
            yield return StartCoroutine(PrepareBundle(assetBundleRef, requiredCRCVersion, true));
            if (assetBundleRef.IsReady)
            {
                yield return Instance.StartCoroutine(AssetBundleManager.Load(assetBundleRef));
                SetOverrideCatalog(assetBundleRef.m_assetBundle.mainAsset as AssetBundleCatalog);
                loadedVersion = requiredCRCVersion;
                // Unloading with false frees the bundle but keeps the catalog object that was
                // taken out of it.
                AssetBundleManager.Unload(assetBundleRef, false);
            }
        }

        // Readiness does not wait for the override; if the attempt above failed, loadedVersion
        // stays -1 and the loop below retries.
        m_isReady = true;

        // LoadCommonBundles starts ManageAssetBundles when it finishes, so the polling starts only
        // after the common bundles are handled.
        Instance.StartCoroutine(LoadCommonBundles());

        while (true)
        {
            // Runs every 5 seconds; when the wanted CRC differs from the loaded one, this retry
            // may download (localCheckOnly false).
            if (loadedVersion != requiredCRCVersion)
            {
                if (requiredCRCVersion != 0)
                {
                    var assetBundleRef = new AssetBundleRef("catalog");
                    yield return StartCoroutine(PrepareBundle(assetBundleRef, requiredCRCVersion, false));
                    if (assetBundleRef.IsReady)
                    {
                        yield return Instance.StartCoroutine(AssetBundleManager.Load(assetBundleRef));
                        SetOverrideCatalog(assetBundleRef.m_assetBundle.mainAsset as AssetBundleCatalog);
                        loadedVersion = requiredCRCVersion;
                        AssetBundleManager.Unload(assetBundleRef, false);
                    }
                }
                else
                {
                    // A CRC of 0 drops the override so GetCurrentCatalog falls back to the local
                    // catalog, and 0 is persisted for later launches.
                    m_overrideCatalog = null;
                    m_assetBundlesDownloadStatus.SetDownloadedBundleCRC("catalog", 0);
                    Save();
                }
            }

            yield return new WaitForSeconds(5.0f);

            var checksum = m_androidChecksum;
            if (checksum != null)
            {
                if (checksum != string.Empty)
                {
                    // The checksum is hex text, e.g. "1A" gives 26; an empty string leaves the
                    // wanted CRC unchanged.
                    requiredCRCVersion = int.Parse(checksum, System.Globalization.NumberStyles.HexNumber);
                }
            }
        }
    }

    IEnumerator LoadLocalCatalog()
    {
        string path = Application.streamingAssetsPath + AssetBundleResourcePath + "/catalog.unity3d";
        // Reads the packaged catalog from streaming assets through the cache, using the version
        // number kept in the status.
        var www = WWW.LoadFromCacheOrDownload(path, m_assetBundlesDownloadStatus.m_catalogVersion);

        yield return www;
        m_assetBundlesDownloadStatus.IncrementCatalogVersion();

        AssetBundle catalogBundle = www.assetBundle;
        m_localCatalog = catalogBundle.mainAsset as AssetBundleCatalog;
        // Unloading with false keeps m_localCatalog usable after the bundle is released.
        catalogBundle.Unload(false);
        // close WWW download object to avoid file access conflicts
        www.Dispose();
        yield return null;
    }

    static void SetOverrideCatalog(AssetBundleCatalog catalog)
    {
        m_overrideCatalog = catalog;
        // Only clears m_isLatest: refs whose bundle is missing from the new catalog or whose CRC
        // differs are marked outdated, and matching ones are left as they were.
        foreach (KeyValuePair<string, AssetBundleRef> item in AssetBundleManager.m_assetBundleContents)
        {
            var catalogData = m_overrideCatalog.GetAssetBundleDataForBundleName(item.Value.m_assetBundleName);
            if ((catalogData == null) || (catalogData.CRC != item.Value.m_crc))
            {
                item.Value.m_isLatest = false;
            }
        }
    }

    static AssetBundleCatalog GetCurrentCatalog()
    {
        return m_overrideCatalog != null ? m_overrideCatalog : m_localCatalog;
    }

    /// <summary>
    /// Load Asset Bundles that are flagged for loading by default
    /// </summary>
    static IEnumerator LoadCommonBundles()
    {
        var catalog = GetCurrentCatalog();
        var commonBundleHandles = new List<AssetBundleHandle>();
        // Registers every common bundle first so their preparations run together, then waits on
        // them one at a time in catalog order.
        for (int index = 0; index < catalog.Bundles.Count; index++)
        {
            if (catalog.Bundles[index].IsCommon)
            {
                var commonBundle = LoadAssetBundle(GetCurrentCatalog().Bundles[index]);
                commonBundle.Ref.m_isCommon = true;
                commonBundleHandles.Add(commonBundle);
            }
        }

        while (commonBundleHandles.Count != 0)
        {
            // Waits until the bundle is ready or has failed; for a failed bundle the Load below
            // does nothing, because TryLoad and Load both check IsReady.
            while (!commonBundleHandles[0].IsReady && !commonBundleHandles[0].Ref.m_errorOccurred)
            {
                yield return null;
            }
            yield return Instance.StartCoroutine(commonBundleHandles[0].Load());
            // The list is worked from the front, so the loop ends once every handle has been
            // waited on and loaded or skipped.
            commonBundleHandles.RemoveAt(0);
        }

        Instance.StartCoroutine(ManageAssetBundles());
    }

    public static IEnumerator ManageAssetBundles()
    {
        while (true)
        {
            AssetBundleCatalog catalog = GetCurrentCatalog();
            // Looks for catalog entries whose CRC differs from the one last recorded on the
            // device.
            for (int i = 0; i < catalog.Bundles.Count; i++)
            {
                var catalogData = catalog.Bundles[i];
                var previousCRC = m_assetBundlesDownloadStatus.GetCRCForBundle(catalogData.BundleName);
                if (catalogData.CRC != previousCRC)
                {
                    AssetBundleRef previousRef = null;
                    if (m_assetBundleContents.TryGetValue(catalogData.BundleName, out previousRef))
                    {
                        // An entry is skipped when the ref in use already targets the catalog CRC,
                        // when it is still loading, or when an upgrade is already queued.
                        if (previousRef.m_crc == catalogData.CRC)
                        {
                            continue;
                        }
                        // if it hasn't completed yet (most likely to occur), dont add this
                        if (previousRef.m_loadInProgress)
                        {
                            continue;
                        }
                        if (m_assetBundleUpgrades.ContainsKey(catalogData.BundleName))
                        {
                            continue;
                        }
                    }
                    var newRef = new AssetBundleRef(catalogData.BundleName);
                    // mustBeLatest makes PrepareBundleAndDependancies target the catalog CRC and
                    // download it if needed.
                    yield return AssetBundleManager.Instance.StartCoroutine(PrepareBundleAndDependancies(newRef, catalogData, true));
                    // The prepared ref is queued only when an older ref is in use; with no
                    // previous ref it is discarded, and only the downloaded cache entry remains
                    // for a later load.
                    if (!newRef.m_errorOccurred && (newRef.m_isLatest) && (previousRef != null) && !m_assetBundleUpgrades.ContainsKey(catalogData.BundleName))
                    {
                        m_assetBundleUpgrades.Add(catalogData.BundleName, newRef);
                    }
                }
                // Yields after each entry, so a long catalog is checked over several frames.
                yield return null;
            }

            yield return new WaitForSeconds(10.0f);
        }
    }

    public static AssetBundleHandle LoadAssetBundleForAsset(string assetName)
    {
        // Returns null when the current catalog has no bundle containing the asset.
        var catalogData = GetCurrentCatalog().GetAssetBundleDataForAssetName(assetName);
        if (catalogData != null)
        {
            return LoadAssetBundle(catalogData);
        }
        return null;
    }

    public static AssetBundleHandle LoadAssetBundle(string assetBundleName)
    {
        AssetBundleRef assetBundleHandle = null;
        if (m_assetBundleContents.TryGetValue(assetBundleName, out assetBundleHandle))
        {
            return new AssetBundleHandle(assetBundleHandle);
        }
        else
        {
            var catalogData = GetCurrentCatalog().GetAssetBundleDataForBundleName(assetBundleName);
            return LoadAssetBundle(catalogData);
        }
    }

    public static AssetBundleHandle LoadAssetBundle(AssetBundleCatalog.AssetBundleData bundleData)
    {
        AssetBundleRef assetBundleHandle = null;
        // Keeps one ref per bundle name; each call wraps the shared ref in a new handle.
        if (m_assetBundleContents.TryGetValue(bundleData.BundleName, out assetBundleHandle))
        {
            return new AssetBundleHandle(assetBundleHandle);
        }
        else
        {
            var assetBundleRef = new AssetBundleRef(bundleData.BundleName);
            // The ref is registered before preparation starts, so callers arriving in the meantime
            // share it rather than starting a second preparation.
            m_assetBundleContents.Add(bundleData.BundleName, assetBundleRef);

            // Not awaited; callers poll the returned handle's IsReady.
            AssetBundleManager.Instance.StartCoroutine(PrepareBundleAndDependancies(assetBundleRef, bundleData, false));

            return new AssetBundleHandle(assetBundleRef);
        }
    }

    static IEnumerator PrepareBundleAndDependancies(AssetBundleRef assetBundleRef, AssetBundleCatalog.AssetBundleData bundleData, bool mustBeLatest)
    {
        // The required bundle is resolved through LoadAssetBundle, so it is shared with other
        // users, and this preparation waits until it is ready.
        if (bundleData.RequiredBundle != null)
        {
            AssetBundleCatalog.AssetBundleData requiredBundleData = GetCurrentCatalog().GetAssetBundleDataForBundleName(bundleData.RequiredBundle);
            if (requiredBundleData != null)
            {
                var requiredBundleDataHandle = LoadAssetBundle(requiredBundleData);
                assetBundleRef.m_requiredBundleRef = requiredBundleDataHandle.Ref;

                while (!requiredBundleDataHandle.IsReady)
                {
                    yield return null;
                }
            }
        }

        // Starts from the CRC last loaded on this device rather than the catalog CRC, so an in-use
        // version is kept until an update is applied.
        var crcToLoad = m_assetBundlesDownloadStatus.GetCRCForBundle(assetBundleRef.m_assetBundleName);
        if (crcToLoad != bundleData.CRC)
        {
            // Jumps straight to the catalog CRC when forced, when nothing was recorded (0), or for
            // a critical download. Example: recorded 0x10, catalog 0x20, not critical, so 0x10 is
            // kept and 0x20 is checked as an upgrade.
            if (mustBeLatest || (crcToLoad == 0) || bundleData.CriticalDownload)
            {
                crcToLoad = bundleData.CRC;
            }
            else if (!m_assetBundleUpgrades.ContainsKey(assetBundleRef.m_assetBundleName))
            {
                var upgradeRef = new AssetBundleRef(assetBundleRef.m_assetBundleName);
                // The upgrade is only checked against the package and cache (localCheckOnly true);
                // it is queued only if that file is already present.
                yield return Instance.StartCoroutine(PrepareBundle(upgradeRef, bundleData.CRC, true));
                if (upgradeRef.IsReady)
                {
                    m_assetBundleUpgrades.Add(assetBundleRef.m_assetBundleName, upgradeRef);
                }
            }
        }

        // Without force or criticality, it first tries the chosen CRC from local storage only,
        // without downloading.
        if (!mustBeLatest && !bundleData.CriticalDownload)
        {
            yield return Instance.StartCoroutine(PrepareBundle(assetBundleRef, crcToLoad, true));
            if (assetBundleRef.m_errorOccurred)
            {
                // On a local miss it falls back to the local catalog's CRC, allowing a download.
                // m_isLatest is true only if that CRC equals the current catalog's. The call is
                // not awaited and the coroutine ends.
                var localBundleData = m_localCatalog.GetAssetBundleDataForBundleName(assetBundleRef.m_assetBundleName);
                if (localBundleData != null)
                {
                    assetBundleRef.m_isLatest = localBundleData.CRC == bundleData.CRC;
                    Instance.StartCoroutine(PrepareBundle(assetBundleRef, localBundleData.CRC, false));
                    yield break;
                }
            }
        }

        // Reached when forced or critical, or when the local-only attempt succeeded, or failed
        // with no local catalog entry; this preparation may download.
        assetBundleRef.m_isLatest = crcToLoad == bundleData.CRC;

        yield return Instance.StartCoroutine(PrepareBundle(assetBundleRef, crcToLoad, false));
    }

    static IEnumerator PrepareBundle(AssetBundleRef assetBundleRef, int crc, bool localCheckOnly)
    {
        // Sets the target CRC and server URL, then checks the package list, then the cache, and
        // downloads only when localCheckOnly is false.
        assetBundleRef.m_crc = crc;
        assetBundleRef.m_url = string.Format("{0}android/{1}", ServerURLs.BundleAddress, assetBundleRef.CacheFileName);

        if (m_embeddedBundles.Exists(assetBundleRef.CacheFileName))
        {
            assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Package;
            assetBundleRef.m_loadInProgress = false;
            assetBundleRef.m_errorOccurred = false;
            yield break;
        }

        // The cache version is fixed at 1, since the CRC in the file name already gives each
        // version its own URL and cache entry.
        if (Caching.IsVersionCached(assetBundleRef.m_url, 1))
        {
            assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Cache;
            assetBundleRef.m_loadInProgress = false;
            assetBundleRef.m_errorOccurred = false;
            yield break;
        }
        else
        {
            if (localCheckOnly)
            {
                assetBundleRef.m_errorOccurred = true;
                assetBundleRef.m_loadInProgress = false;
                yield break;
            }

            assetBundleRef.m_errorOccurred = false;
            yield return null;

            using (WWW download = WWW.LoadFromCacheOrDownload(assetBundleRef.m_url, 1))
            {
                // Background fetches run at low thread priority; TryLoad opens bundles at high
                // priority when they are actually needed.
                download.threadPriority = ThreadPriority.Low;

                // Wait for download to complete		
                while (!download.isDone)
                {
                    yield return null;
                }
                
                // On failure the source is left as it was and the error flag makes IsReady false.
                if (download.error != null)
                {
                    download.Dispose();
                    assetBundleRef.m_errorOccurred = true;
                    assetBundleRef.m_loadInProgress = false;
                    yield break;
                }
            }
        }

        // The download only fills the cache; the WWW is disposed here, and TryLoad opens the
        // bundle from the cache later.
        assetBundleRef.m_loadSource = AssetBundleRef.LoadSource.Cache;
        assetBundleRef.m_loadInProgress = false;
        assetBundleRef.m_errorOccurred = false;
    }

    /// <summary>
    /// Deferred loading of the AssetBundle
    /// </summary>
    public static IEnumerator Load(AssetBundleRef assetBundleRef)
    {
        // Only a bundle that became ready has its CRC chain recorded and the status file
        // rewritten.
        yield return Instance.StartCoroutine(TryLoad(assetBundleRef));
        if (assetBundleRef.IsReady)
        {
            // Snapshot the current validated bundles to disk to restore state in the future
            SnapshotVersion(assetBundleRef);
            Save();
        }
    }

    static IEnumerator TryLoad(AssetBundleRef assetBundleRef)
    {
        // A null ref ends the recursion, and the dependency is opened before this bundle.
        if ((assetBundleRef != null) && assetBundleRef.IsReady)
        {
            yield return Instance.StartCoroutine(TryLoad(assetBundleRef.m_requiredBundleRef));

            if (!assetBundleRef.IsLoaded)
            {
                if (assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Cache)
                {
                    if (assetBundleRef.m_www != null)
                    {
                        // Another TryLoad on this ref is already opening it; this one waits for it
                        // to finish.
                        while (assetBundleRef.m_www != null)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        assetBundleRef.m_www = WWW.LoadFromCacheOrDownload(assetBundleRef.m_url, 1);
                        assetBundleRef.m_www.threadPriority = ThreadPriority.High;

                        yield return assetBundleRef.m_www;

                        assetBundleRef.m_assetBundle = assetBundleRef.m_www.assetBundle;
                        assetBundleRef.m_www.Dispose();
                        assetBundleRef.m_www = null;
                    }
                }
                else if (assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Package)
                {
                    // == .unity3d files ==
                    if (assetBundleRef.m_www != null)
                    {
                        while (assetBundleRef.m_www != null)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        // Package bundles are opened from ResourcePath under streaming assets
                        // instead of the server URL.
                        assetBundleRef.m_www = WWW.LoadFromCacheOrDownload(assetBundleRef.ResourcePath, "1601221403".GetHashCode());
                        assetBundleRef.m_www.threadPriority = ThreadPriority.High;

                        yield return assetBundleRef.m_www;

                        assetBundleRef.m_assetBundle = assetBundleRef.m_www.assetBundle;
                        assetBundleRef.m_www.Dispose();
                        assetBundleRef.m_www = null;
                    }
                }

                // Recorded so that RequiresReload can later tell if the dependency moved to
                // another CRC.
                assetBundleRef.m_requiredBundleLoadedCRC = (assetBundleRef.m_requiredBundleRef != null) ? assetBundleRef.m_requiredBundleRef.m_crc : 0;
            }
        }
    }

    static void SnapshotVersion(AssetBundleRef assetBundleRef)
    {
        if (assetBundleRef != null)
        {
            // Package bundles are recorded as 0, which PrepareBundleAndDependancies treats as
            // nothing recorded, so the next preparation targets the catalog CRC directly.
            var crc = (assetBundleRef.m_loadSource == AssetBundleRef.LoadSource.Package) ? 0 : assetBundleRef.m_crc;
            m_assetBundlesDownloadStatus.SetDownloadedBundleCRC(assetBundleRef.m_assetBundleName, crc);
            SnapshotVersion(assetBundleRef.m_requiredBundleRef);
        }
    }

    public static void Unload(AssetBundleRef assetBundleRef, bool unloadRequiredBundles, bool updating = false)
    {
        if (assetBundleRef != null)
        {
            // With updating set, only refs with a newer version pending are unloaded, and the
            // recursion into dependencies stops at the first ref without one.
            if (!updating || assetBundleRef.IsLatestPending)
            {
                if (assetBundleRef.IsLoaded)
                {
                    // Unload(false) frees the bundle but leaves assets already taken from it
                    // alive.
                    assetBundleRef.m_assetBundle.Unload(false);
                    assetBundleRef.m_assetBundle = null;
                    assetBundleRef.m_requiredBundleLoadedCRC = 0;
                }

                if (unloadRequiredBundles)
                {
                    Unload(assetBundleRef.m_requiredBundleRef, unloadRequiredBundles, updating);
                }
            }
        }
    }

    public static void UnloadAll(AssetBundleRef assetBundleRef, bool unloadRequiredBundles)
    {
        if (assetBundleRef != null)
        {
            if (assetBundleRef.IsLoaded)
            {
                // Unload(true) also destroys assets taken from the bundle, so AssetManager is told
                // to drop its references to them.
                assetBundleRef.m_assetBundle.Unload(true);
                assetBundleRef.m_assetBundle = null;
                assetBundleRef.m_requiredBundleLoadedCRC = 0;
                AssetManager.OnAssetUnloadAll(assetBundleRef);
            }

            if (unloadRequiredBundles)
            {
                UnloadAll(assetBundleRef.m_requiredBundleRef, unloadRequiredBundles);
            }
        }
    }

    /// <summary>
    /// Update the Latest AssetBundle Downloaded
    /// </summary>
    public IEnumerator UpdateToLatest(AssetBundleRef assetBundleRef)
    {
        // The outdated chain is unloaded first because Copy overwrites m_assetBundle, which would
        // otherwise lose the reference to a bundle that is still open. The upgrades are then
        // copied in and the chain is reopened and recorded.
        if (assetBundleRef.IsLatestPending)
        {
            AssetBundleManager.Unload(assetBundleRef, true, true);

            TryUpdatetoLatest(assetBundleRef);

            yield return Instance.StartCoroutine(AssetBundleManager.Load(assetBundleRef));
        }
    }

    static void TryUpdatetoLatest(AssetBundleRef assetBundleRef)
    {
        if (assetBundleRef != null)
        {
            // Dependencies are swapped before the bundle that needs them, matching the order
            // TryLoad opens them.
            TryUpdatetoLatest(assetBundleRef.m_requiredBundleRef);

            AssetBundleRef updateBundleRef = null;
            if (m_assetBundleUpgrades.TryGetValue(assetBundleRef.m_assetBundleName, out updateBundleRef))
            {
                assetBundleRef.Copy(updateBundleRef);
                // Removing the entry lets ManageAssetBundles queue a later version for this name.
                m_assetBundleUpgrades.Remove(assetBundleRef.m_assetBundleName);
            }
        }
    }

    /// <summary>
    /// Delegates to whichever catalog GetCurrentCatalog returns, so results change once an override
    /// catalog is set.
    /// </summary>
    public static int GetAssetBundlesForBaseName(string baseName, out List<AssetBundleCatalog.AssetBundleData> bundles)
    {
        return GetCurrentCatalog().GetAssetBundlesForBaseName(baseName, out bundles);
    }
}
