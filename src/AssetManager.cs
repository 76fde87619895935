/*
 * Keeps one shared record per asset name and fills it in the background. LoadAsset hands back a
 * handle at once, while a coroutine on the singleton waits for the bundle catalog, loads the
 * bundle that lists the asset, and stores both the loaded object and that bundle's CRC in the
 * record. Assets that no bundle lists come from Resources instead. Reload compares the stored CRC
 * with the bundle's current CRC to decide whether to load again. OnAssetUnloadAll clears the
 * records of an unloaded bundle, so a later Load fetches them anew.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SonicDash.Utils;

[RequireComponent(typeof(AssetBundleManager))]
public class AssetManager : MonoSingleton<AssetManager> {
	/// <summary>
	/// Static, so the records are shared by every caller. Keyed by asset name alone, so two
	/// requests with the same name share one record even if their path or type differ.
	/// </summary>
	private static Dictionary<string, AssetRef> m_contents = new Dictionary<string, AssetRef>();

    public class AssetRef {
		public AssetBundleHandle m_assetBundle;
		public string m_assetName;
		public string m_assetPath;
		public System.Type m_assetType;

		public Object m_asset;
		public int m_loadedCRC;

		public AssetRef(string assetName, string assetPath, System.Type type) {
			m_assetName = assetName;
			m_assetPath = assetPath;
			m_assetType = type;
			m_loadedCRC = 0;
		}
	}

	/// <summary>
	/// Bit values 1, 2 and 4, so they can be combined in one BitFlags32 and tested separately; for
	/// example, Async | UnloadAssetBundleOnComplete is 6.
	/// </summary>
	public enum Flags {
		UpdateToLatest = 1 << 0,
		UnloadAssetBundleOnComplete = 1 << 1,
		Async = 1 << 2
	};

	/// <summary>
	/// Returns at once, and the handle's asset stays null until the coroutine finishes. For a known
	/// name the first path and type are kept, and a new load starts only when no asset is held, for
	/// example after OnAssetUnloadAll cleared it.
	/// </summary>
	public static AssetHandle LoadAsset(string assetName, string assetPath, System.Type type) {
		AssetRef assetRef;
		if (m_contents.TryGetValue(assetName, out assetRef)) {
			// already exists
			if (assetRef.m_asset == null) {
				Instance.StartCoroutine(LoadAsset(assetRef));
			}
		} else {
			assetRef = new AssetRef(assetName, assetPath, type);
			m_contents.Add(assetName, assetRef);
			Instance.StartCoroutine(LoadAsset(assetRef));
		}

		return new AssetHandle(assetRef);
	}

	/// <summary>
	/// Finds the bundle that lists the asset once the catalog is ready, loads the bundle and then
	/// the asset from it, recording the bundle CRC it came from. An asset no bundle lists is
	/// loaded from the Resources at its path.
	/// </summary>
	private static IEnumerator LoadAsset(AssetRef assetRef) {
		while (!AssetBundleManager.IsReady) {
			yield return null;
		}

		if (assetRef.m_assetBundle == null) {
			assetRef.m_assetBundle = AssetBundleManager.LoadAssetBundleForAsset(assetRef.m_assetName);
		}

		if (assetRef.m_assetBundle == null) {
			// Example: path "UI" with name "Icon" gives "UI/Icon", and a null or empty path gives
			// just "Icon". Resources.Load is synchronous, so the coroutine ends here and
			// m_loadedCRC stays 0.
			string path = string.IsNullOrEmpty(assetRef.m_assetPath) ? assetRef.m_assetName : assetRef.m_assetPath + "/" + assetRef.m_assetName;
			assetRef.m_asset = Resources.Load(path, assetRef.m_assetType);
			yield break;
		}

		while (!assetRef.m_assetBundle.IsReady) {
			yield return null;
		}

		yield return Instance.StartCoroutine(assetRef.m_assetBundle.Load());

		if (assetRef.m_assetBundle.IsLoaded) {
			assetRef.m_asset = assetRef.m_assetBundle.Bundle.LoadAsset(assetRef.m_assetName, assetRef.m_assetType);
			assetRef.m_loadedCRC = assetRef.m_assetBundle.CRC;
		}
	}

	/// <summary>
	/// Expects a bundle-backed record, because m_assetBundle is read without a null check. The
	/// asset is reloaded only when the CRC changed. Clearing m_asset first means readers see null
	/// until the new asset is in.
	/// </summary>
	public static IEnumerator Reload(AssetRef assetRef) {
		if (assetRef.m_assetBundle.IsLatest == false && assetRef.m_assetBundle.IsLatestPending) {
			yield return Instance.StartCoroutine(assetRef.m_assetBundle.UpdateToLatest());
		}

		if (assetRef.m_loadedCRC != assetRef.m_assetBundle.CRC) {
			assetRef.m_asset = null;
			yield return Instance.StartCoroutine(LoadAsset(assetRef));
		}
	}

	public static IEnumerator Load(AssetRef assetRef) {
		if (assetRef.m_asset == null) {
			yield return Instance.StartCoroutine(LoadAsset(assetRef));
		}
	}

	/// <summary>
	/// The record stays in m_contents, so a later Load brings the asset back.
	/// </summary>
	public static void UnloadBundle(AssetRef assetRef) {
		assetRef.m_asset = null;
		if (assetRef.m_assetBundle != null && assetRef.m_assetBundle.IsLoaded) {
			assetRef.m_assetBundle.Unload();
		}
	}

	// Called from AssetBundleManager when it unloads this AssetBundleRef
	// so we can forget the asset as well
	public static void OnAssetUnloadAll(AssetBundleManager.AssetBundleRef assetBundleRef) {
		// Compares the bundle Ref of each record by reference. Each matching record keeps its
		// bundle handle, so its next load goes straight back to that bundle.
		foreach (var pair in m_contents) {
			if (pair.Value.m_assetBundle != null && pair.Value.m_assetBundle.Ref == assetBundleRef) {
				pair.Value.m_asset = null;
			}
		}
	}

    /// <summary>
    /// Sets control[index] to true when done, so a caller running several of these can poll one
    /// bool array. Only GameObjects that carry T on themselves are added, since GetComponent does
    /// not search children.
    /// </summary>
    public static IEnumerator LoadASyncFromAssetBundle<T>(AssetBundleCatalog.AssetBundleData assetBundleData, List<T> assets, BitFlags32 bitFlags, bool[] control, int index) where T : MonoBehaviour {
        AssetBundleHandle assetBundle = AssetBundleManager.LoadAssetBundle(assetBundleData.BundleName);
        while (assetBundle.IsReady == false) {
            yield return null;
        }

        // need to wait for latest
        if (bitFlags.isSet((uint)Flags.UpdateToLatest) && assetBundle.IsLatestPending) {
            yield return Instance.StartCoroutine(assetBundle.UpdateToLatest());
        }

        yield return Instance.StartCoroutine(assetBundle.Load());

        IList<string> bundleAssets = assetBundleData.Assets;
        if (bitFlags.isSet((uint)Flags.Async)) {
            List<AssetBundleRequest> requests = new List<AssetBundleRequest>(bundleAssets.Count);

            // start all requests together, should be faster! (well... in theory)
            for (int i = 0; i < bundleAssets.Count; ++i) {
                AssetBundleRequest request = assetBundle.Bundle.LoadAssetAsync(bundleAssets[i], typeof(GameObject));
                requests.Add(request);
            }

            // Polls only the last outstanding request and waits a frame while it is unfinished, so
            // results arrive in reverse bundle order: assets A, B, C are added as C, B, A.
            while (requests.Count > 0) {
                int requestIndex = requests.Count - 1;
                
                if (requests[requestIndex].isDone) {
                    GameObject gObject = requests[requestIndex].asset as GameObject;

                    if (gObject != null) {
                        T section = gObject.GetComponent<T>();

                        if (section != null) {
                            assets.Add(section);
                        }
                    }

                    requests.RemoveAt(requestIndex);
                }
                else {
                    yield return null;
                }
            }
        }
        else {
            float startTimeAsset = Time.realtimeSinceStartup;

            // Synchronous, so every GameObject in the bundle is loaded within this frame.
            System.Object[] objects = assetBundle.Bundle.LoadAllAssets(typeof(GameObject));

            float endTimeAsset = Time.realtimeSinceStartup;

            for (int i = 0; i < objects.Length; ++i) {
                GameObject gObject = objects[i] as GameObject;

                if (gObject != null) {
                    T section = gObject.GetComponent<T>();

                    if (section != null) {
                        assets.Add(section);
                    }
                }
            }
        }
        
        if (bitFlags.isSet((uint)Flags.UnloadAssetBundleOnComplete)) {
            assetBundle.Unload();
        }

        control[index] = true;        
    }

    public static IEnumerator LoadAllAssetsWithComponent<T>(string assetBundleName, string localFolder, List<T> assets, Flags flags) where T : MonoBehaviour {
        yield break;
    }

    public static IEnumerator LoadAllAssetsOfType<T>(string assetBundleName, string localFolder, List<T> assets, Flags flags) where T : UnityEngine.Object {
        yield break;
    }
}
