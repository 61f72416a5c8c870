/*
 * Static network settings: the request endpoint, two asset bundle download paths left empty, a
 * ten-second request timeout and a five-second asset bundle timeout.
 */
using System;

public class NetworkConfig {
	public static string RequestUrl = "http://game-server.example/bpdev/request.aspx";

	public static string AssetBundleDownloadPath = string.Empty;
	public static string AssetBundleDownloadSecondPath = string.Empty;

	public static TimeSpan TimeOut = new TimeSpan (0, 0, 10);
	public static TimeSpan TimeOutAssetBundle = new TimeSpan (0, 0, 5);

	public static void SetRequestUrl(bool isAzure = true) {
	}
}
