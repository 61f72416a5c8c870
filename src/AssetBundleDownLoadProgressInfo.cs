/// <summary>
/// Progress of AssetBundleDownLoader.Download, sent once before each bundle, on every frame of
/// its download and once when it is done.
/// </summary>
public struct AssetBundleDownLoadProgressInfo
{
	/// <summary>
	/// New-version bundles downloaded so far.
	/// </summary>
	public int current;

	/// <summary>
	/// New-version bundles to download.
	/// </summary>
	public int total;

	/// <summary>
	/// Progress of the current bundle, 0 to 1.
	/// </summary>
	public float currentProgress;

	/// <summary>
	/// Size of the current bundle in kilobytes, -1 when unknown.
	/// </summary>
	public float currentSize;

	/// <summary>
	/// Whether the current bundle is downloaded rather than taken from the cache.
	/// </summary>
	public bool isNewVersion;
}
