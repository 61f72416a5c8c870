/*
 * Builds server configuration from a parsed property list: an optional top-level status plus one
 * config per client version, keyed by the integer ParseVersion makes of each version string.
 * Lookups take the config with the highest key not above the client's version. State and notice
 * come from the top-level status first, falling back to that config's status. LoadFromPlist
 * creates the dictionary, so the getters need an instance it built.
 */
using System.Collections.Generic;
using ElneFen.Data;

public class NetworkConfigData 
{
    public ServerStatusData status;
    public Dictionary<int, ServerConfigData> serverConfigDict;

    /// <summary>
    /// Keeps the largest key that is at most version, in any dictionary order. Keys 10000 and 10200
    /// with version 10105 give the 10000 entry, and null comes back when every key is higher.
    /// </summary>
    public ServerConfigData GetConfig(int version)
    {
        int minVersion = 0;
        ServerConfigData ret = null;
        foreach (var pair in serverConfigDict)
        {
            if (null == ret && pair.Key <= version)
            {
                ret = pair.Value;
                minVersion = pair.Key;
                continue;
            }

            if (minVersion < pair.Key && pair.Key <= version)
            {
                ret = pair.Value;
                minVersion = pair.Key;
            }
        }

        return ret;
    }

    public ServerStateType GetServerState(int version)
    {
        if (null != status)
            return status.state;

        ServerConfigData config = GetConfig (version);
        if (null != config && null != config.status)
            return config.status.state;

        // Reached only when neither status exists.
        return ServerStateType.kInvalid;
    }

    public string GetSystemNotice(int version)
    {
        if (null != status && string.Empty != status.notice)
            return status.notice;

		ServerConfigData config = GetConfig(version);
		if (null != config && null != config.status && string.Empty != config.status.notice)
            return config.status.notice;

        return string.Empty;
    }

    public static NetworkConfigData LoadFromPlist(PList plist)
    {
        NetworkConfigData ret = new NetworkConfigData ();
        ret.serverConfigDict = new Dictionary<int, ServerConfigData> ();

        if (plist.ContainsKey("status"))
            ret.status = ServerStatusData.LoadFromPlist ((PList)plist["status"]);

        PList listPlist = (PList)plist["server"];
        foreach (KeyValuePair<string, object> pair in listPlist)
        {
            int versionKey = ElneFen.Version.ParseVersion(pair.Key);
            // Add throws on a repeated key, and "1.2" and "01.02" both parse to 102.
            ret.serverConfigDict.Add(versionKey, ServerConfigData.LoadFromPlist((PList)pair.Value));
        }

        return ret;
    }
}

public class ServerConfigData
{
    public ServerStatusData status;
    public string request;
    public string storeURL;
    public string assetBundle;
    public string assetBundle_china;

    public static ServerConfigData LoadFromPlist(PList plist)
    {
        ServerConfigData ret = new ServerConfigData ();

        // Status is optional here, but the four string keys are read unconditionally.
        if (plist.ContainsKey("status"))
            ret.status = ServerStatusData.LoadFromPlist ((PList)plist["status"]);

        ret.request = (string)plist["request"];
        ret.storeURL = (string)plist["storeURL"];
        ret.assetBundle = (string)plist["assetBundle"];
        ret.assetBundle_china = (string)plist["assetBundle_china"];

        return ret;
    }
}

public class ServerStatusData
{
    public string notice;
    public ServerStateType state;
    public int minDataVersion;
    public int minClientVersion;
    public bool japanLive;

    public static ServerStatusData LoadFromPlist(PList plist)
    {
        // japanLive is true only for a stored 1, and minClientVersion goes through ParseVersion so
        // it compares directly with the client's parsed version.
        return new ServerStatusData
			{
                notice = (string)plist["notice"],
                state = (ServerStateType)(int)plist["state"],
                minDataVersion = (int)plist["minDataVersion"],
                minClientVersion = ElneFen.Version.ParseVersion((string)plist["minClientVersion"]),
                japanLive = 1 == (int)plist["japanLive"],
			};
    }
}
