/*
 * Manages asset bundles served from two mirror servers. SetURL must run first to set both mirror
 * bases. CheckNewVersion then fetches the platform manifest bundle, switching mirrors on a timeout
 * or error, and reports whether any listed bundle is missing from Unity's cache for its manifest
 * hash. Download needs that manifest; it loads every bundle from cache or network into
 * m_bundleStorage and reports progress. GetAsset, LoadAsyncAsset and the unload methods work on
 * that dictionary afterwards. The check and the download share one retry counter, and each resets
 * it to zero on success or when it gives up.
 */
using UnityEngine;
using System;
using PelbeLor.Library;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public class AssetBundleDownLoader : TMonoSingleton<AssetBundleDownLoader>
{
    /// <summary>
    /// Set to true only after a manifest bundle has downloaded without error; nothing in this class
    /// sets it back to false.
    /// </summary>
    public static bool UseAssetBundle = false;
    private const string editorPath = "Android";
    private const string androidPath = "Android";
    private const string iosPath = "iOS";
    private int m_currentNumberOfTryOn = 0;
    /// <summary>
    /// A retry runs when the incremented counter is still at most this value. With 5, a check makes
    /// six attempts in all, alternating mirrors, before reporting false. Example: failures 1 to 5
    /// each start a new attempt, and the sixth failure makes the counter 6, which exceeds 5.
    /// </summary>
    private int m_maxNumberOfTryOn = 5;

    /// <summary>
    /// Keyed by bundle name from the manifest. Only Download fills it; UnloadBundle and
    /// UnloadAllBundles empty it.
    /// </summary>
    public Dictionary<string, AssetBundle> m_bundleStorage;

    // local 
    private string m_url;

    // server
    private string m_firsturl;
    private string m_secondurl;
    private AssetBundleManifest m_assetBundleManifest;
    private AssetBundle m_serverBundle;
    private String m_fontAssetVariant;

    public override void Initialize()
    {
        m_bundleStorage = new Dictionary<string, AssetBundle>();
        m_assetBundleManifest = null;
    }

    public override void Destroy()
    {
    }

    /// <summary>
    /// Only "en" is remapped, to "cn"; any other value, including null, is stored unchanged.
    /// </summary>
    public void SetFontAssetVariant(String var)
    {
        if (var == "en")
            var = "cn";
        m_fontAssetVariant = var;
    }

    // 서버버전 체크용 
    public void SetURL(String url, string url2)
    {
        // Both mirrors get the platform's folder, and m_url starts on the first mirror.
        url = url + GetPlatformName() + "/";
        url2 = url2 + GetPlatformName() + "/";
        m_url = url;
        m_firsturl = url;
        m_secondurl = url2;
    }

    // server (Manifest 번들을 체크할때 사용)
    public IEnumerator CheckNewVersion(Action<Boolean> result)
    {
        // The manifest bundle is named after the platform folder, so on Android the request path
        // ends in "Android/Android".
        string wwwUrl = m_url + GetPlatformName();
        // The random query value, from 1 to 99999999, makes each request URL differ, so a cached
        // HTTP response for an earlier URL is not reused.
        WWW www = new WWW(wwwUrl + "?p=" + UnityEngine.Random.Range(1, 100000000).ToString());

        // The timeout is counted down by frame time. It measures elapsed game time per attempt and
        // starts again with each retry.
        float timeout = (float)NetworkConfig.TimeOutAssetBundle.TotalSeconds;
        while (!www.isDone)
        {
            yield return null;

            timeout -= Time.deltaTime;
            if (timeout < 0.0f)
            {
                // On a timeout or an error the check switches mirror and restarts in a new
                // coroutine. This one ends, so result is called once, by the attempt that succeeds
                // or with false when the tries run out.
                retryOtherURLCheckVersion(result);
                yield break;
            }
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            retryOtherURLCheckVersion(result);
            yield break;
        }

        m_currentNumberOfTryOn = 0;
        // The server bundle stays loaded because the manifest comes from it; ClearLoadedBundles
        // unloads it.
        m_serverBundle = www.assetBundle;

        UseAssetBundle = true;

        www.Dispose();

        // Unity stores the manifest inside the platform manifest bundle under the asset name
        // "AssetBundleManifest".
        m_assetBundleManifest = m_serverBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");

        // This calls the result callback directly, so a successful check reports in the same frame
        // the request completes.
        CheckCurrentBundleManifestNewVersion(result);
    }

    // server
    public void CheckCurrentBundleManifestNewVersion(Action<Boolean> result)
    {
        // Needs m_assetBundleManifest, so it can only follow a successful CheckNewVersion.
        String[] bundleNames = getAllAssetBundles();
        bool isNewVersion = false;
        // Stops at the first bundle whose hash is not cached for its URL; an empty manifest
        // reports false.
        for (int i = 0; i < bundleNames.Length; ++i)
        {
            string assetBundleName = bundleNames[i];
            isNewVersion = !Caching.IsVersionCached(m_url + assetBundleName, m_assetBundleManifest.GetAssetBundleHash(assetBundleName));
            if (isNewVersion == true)
                 break;
        }

        result(isNewVersion);
    }

    private void retryOtherURLCheckVersion(Action<Boolean> result)
    {
        // The mirror switches before the counter is checked, so every failure, including the one
        // that gives up, leaves m_url on the other mirror.
        m_url = m_url == m_firsturl ? m_secondurl : m_firsturl;
        if (++m_currentNumberOfTryOn > m_maxNumberOfTryOn)
        {
            m_currentNumberOfTryOn = 0;
            result(false);
            return;
        }
        StartCoroutine(CheckNewVersion(result));
    }

    private bool getDownloadSize(string url, out float downloadSize)
    {
        downloadSize = 0;

        var req = System.Net.WebRequest.Create(url);

        try
        {
            req.Method = "HEAD";
            // GetResponse is synchronous, so the calling frame waits for the server's reply. Any
            // exception returns false, and the caller then reports a size of -1.
            using (System.Net.WebResponse resp = req.GetResponse())
            {
                int contentLength;
                if (int.TryParse(resp.Headers.Get("Content-Length"), out contentLength))
                {
                    // Content-Length is in bytes, so integer division gives whole kilobytes
                    // rounded down: 1536 bytes becomes 1.
                    downloadSize = contentLength / (1024);
                }
                else
                {
                    // A missing or non-numeric header still returns true, with -1 as the size.
                    downloadSize = -1;
                }
            }
            return true;
        }
        catch (WebException)
        {
            ///  WebException e will get thrown when there is a problem so check
            ///  for status code or type to determine that the file does not exist
            return false;
        }
        catch (Exception)
        {
            ///  Unable to access URL
            return false;
        }
    }

    private String[] getAllAssetBundles()
    {
        return m_assetBundleManifest.GetAllAssetBundles();
    }

    // progress 형태로 이벤트를 알려줌
    // 이 과정을 거치면 m_bundleStorage 를 통해서 필요한 asset 및 다운 받은 bundle 에 접근 가능.
    public IEnumerator Download(Action<AssetBundleDownLoadProgressInfo> progress)
    {
        // This first pass counts only uncached bundles, so total is the number to download, not
        // the manifest size. Example: 10 bundles with 3 uncached gives a total of 3, and current
        // rises only when one of those 3 finishes.
        String[] assetBundleNames = getAllAssetBundles();
        int loadedAssetBundleCount = 0;
        int totalAssetBundleCount = 0;
        for (int i = 0; i < assetBundleNames.Length; ++i)
        {
            String assetBundleName = assetBundleNames[i];
            if (!Caching.IsVersionCached(m_url + assetBundleName, m_assetBundleManifest.GetAssetBundleHash(assetBundleName)))
            {
                totalAssetBundleCount++;
            }
        }

        for (int i = 0; i < assetBundleNames.Length; ++i)
        {
            string assetBundleName = assetBundleNames[i];

            // Bundles already held are skipped, so a repeated call loads only the ones not yet
            // stored.
            if (m_bundleStorage.ContainsKey(assetBundleName))
            {
                continue;
            }

            string assetBundleURL = m_url + assetBundleName;

            // Local Asset Bundle cache 에 이 번들이 존재 하는지 확인
            bool isNewVersion = !Caching.IsVersionCached(assetBundleURL, m_assetBundleManifest.GetAssetBundleHash(assetBundleName));

            // Asset bundle 로드
            WWW www = WWW.LoadFromCacheOrDownload(assetBundleURL, m_assetBundleManifest.GetAssetBundleHash(assetBundleName));

            AssetBundleDownLoadProgressInfo info;
            info.current = loadedAssetBundleCount;
            info.total = totalAssetBundleCount;
            info.currentProgress = 0;
            float downloadSize = -1;
            if (getDownloadSize(assetBundleURL, out downloadSize))
            {
                info.currentSize = downloadSize;
            }
            else
            {
                info.currentSize = -1;
            }

            info.isNewVersion = isNewVersion;

            // Reported once before waiting, with currentProgress 0, so the listener learns the
            // size and whether this is a new download.
            progress(info);

            while (!www.isDone)
            {
                yield return null;;
                info.currentProgress = www.progress;

                progress(info);

                // On error every stored bundle is released and the whole download restarts, up
                // to m_maxNumberOfTryOn times; after that the download ends.
                // Bundles already cached load again without a new download. This coroutine waits
                // for the restart to finish, then ends.
                if (!string.IsNullOrEmpty(www.error))
                {
                    yield return null;
                    if (++m_currentNumberOfTryOn > m_maxNumberOfTryOn)
                    {
                        m_currentNumberOfTryOn = 0;
                        yield break;
                    }
                    UnloadAllBundles();
                    yield return StartCoroutine(Download(progress));
                    yield break;
                }
            }

            // Only non-null bundles are stored. A bundle that failed to load is skipped but is
            // still counted below if it was new.
            if (www.assetBundle != null)
            {
                m_bundleStorage.Add(assetBundleName, www.assetBundle);
            }

            www.Dispose();

            if (isNewVersion == true)
            {
                // Cached bundles leave current unchanged, so current can reach total only through
                // new downloads.
                loadedAssetBundleCount++;
            }

            info.current = loadedAssetBundleCount;
            info.currentProgress = 1.0f;
            progress(info);
        }
        // Reached only after a full pass, so success clears any retries counted earlier.
        m_currentNumberOfTryOn = 0;
    }

    // ReourceManager 쪽에서 사용할 메소드
    public IEnumerator LoadAsyncAsset(string bundleName, string assetName, Action<float> progress)
    {
        AssetBundle bundle;
        if (m_bundleStorage.TryGetValue(bundleName, out bundle))
        {
            // Progress is reported each frame until the load is done, and once more afterwards;
            // progress may be null. An unknown bundle name ends the coroutine at once with no
            // callback.
            AssetBundleRequest request = bundle.LoadAssetAsync(assetName);

            while (!request.isDone)
            {
                if (progress != null)
                {
                    progress(request.progress);
                }

                yield return null;
            }

            if (progress != null)
            {
                progress(request.progress);
            }
            yield return null;
        }
    }

    // ReourceManager 쪽에서 사용할 메소드
    public T GetAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
        AssetBundle bundle;
        if (m_bundleStorage.TryGetValue(bundleName, out bundle))
        {
            // Returns null when the bundle is not stored. LoadAsset itself returns null when the
            // bundle has no asset of that name and type.
            T asset = bundle.LoadAsset<T>(assetName);
            return asset ;
        }

        return null;
    }

    public void UnloadBundle(string bundleName)
    {
        AssetBundle bundle;
        if (m_bundleStorage.TryGetValue(bundleName, out bundle))
        {
            // Unload(false) frees the bundle but keeps assets already loaded from it.
            bundle.Unload(false);
            m_bundleStorage.Remove(bundleName);
        }
    }

    public void UnloadAllBundles()
    {
        // The dictionary is null before Initialize has run, in which case there is nothing to
        // unload.
        if (m_bundleStorage != null)
        {
            foreach (KeyValuePair<string, AssetBundle> pair in m_bundleStorage)
            {
                if (pair.Value == null)
                {
                    continue;
                }

                pair.Value.Unload(false);
            }

            m_bundleStorage.Clear();
        }
    }

    public void ClearLoadedBundles()
    {
        UnloadAllBundles();

        if (null != m_serverBundle)
        {
            // Unload(true) also destroys every asset loaded from the server bundle, the manifest
            // among them.
            m_serverBundle.Unload(true);
        }
    }

    public string GetBundleVersion(string bundleName)
    {
        if (null != m_assetBundleManifest)
        {
            // Returns the manifest hash as text once a manifest exists. Before that it returns
            // "localversion_" plus the app version, for example "localversion_1.0.3".
            return m_assetBundleManifest.GetAssetBundleHash(bundleName).ToString();
        }
        else
        {
            return string.Format("localversion_{0}", Application.version);
        }
    }

    // for AssetBudleDownloader : CheckNewVersion 
    public string GetPlatformName()
    {
        return GetPlatformForAssetBundles(Application.platform);
    }

    // for AssetBudleDownloader : CheckNewVersion 
    private string GetPlatformForAssetBundles(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.Android:
                return androidPath;
            case RuntimePlatform.IPhonePlayer:
                return iosPath;
            case RuntimePlatform.WebGLPlayer:
                return "WebGL";
            case RuntimePlatform.WindowsWebPlayer:
            case RuntimePlatform.OSXWebPlayer:
                return "WebPlayer";
            case RuntimePlatform.WindowsPlayer:
                return "Windows";
            case RuntimePlatform.OSXPlayer:
                return "OSX";
            // Other platforms, the editor included, get null. String concatenation in SetURL and
            // CheckNewVersion treats that null as an empty string.
            default:
                return null;
        }
    }

    public string GetLocalAssetBundlePath()
    {
        return "file://" + Application.dataPath.Replace("Assets", string.Empty) + "BundleFiles/";
    }
}
