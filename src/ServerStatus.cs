/*
 * Downloads the platform's network config XML, parses it and decides whether the client may play.
 * Load is a coroutine that fetches the file, picks the config for the client's version and shows a
 * popup for the server state. It then publishes the request and asset bundle paths and checks the
 * minimum client version. Popups go through DisplayAlertPopup, which must be set before Load or
 * none are shown. CanPlay and loaded report the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerStatus 
{
	public const string kServerStatusUrl = "http://login.example/status/";
    public const string kFileNameIOS = "networkconfig_ios.xml";
    public const string kFileNameAOS = "networkconfig_aos.xml";

    public struct BPMessagePopupData
    {
        public string message;
        public BPMessageType messageType;
        public string okayButtonString;
        public string cancelButtonString;
        public Action okayButtonAction;
        public Action cancelButtonAction;
    }

    /// <summary>
    /// Renders popups; while null, displayPopup and displayMaintenancePopup do nothing.
    /// </summary>
    public Action<BPMessagePopupData> DisplayAlertPopup;

	/// <summary>
	/// Becomes true only when Load reaches its end with a config found; a download error or missing
	/// config leaves it false.
	/// </summary>
	public bool loaded;

    private bool m_canPlay = true;

    public bool CanPlay()
    {
        return m_canPlay;
    }

	public IEnumerator Load(Action failed)
	{
		// An environment variable overrides the base address; iPhone players get the iOS file name
		// and every other platform gets the other one.
		string url = (Environment.GetEnvironmentVariable("GAME_SERVER_STATUS_URL") ?? kServerStatusUrl) + ((Application.platform == RuntimePlatform.IPhonePlayer) ? kFileNameIOS : kFileNameAOS);
        // The random query value changes the address on each request, making a cached response
        // less likely.
        WWW www = new WWW(url+"?p="+UnityEngine.Random.Range(1,100000000));
		yield return www;

		if (www.error != null) 
		{
            // On a download error OK runs failed and Close quits.
            displayPopup(PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.network1"), BPMessageType.kOk, failed, getQuitApplicationAction());
			yield break;
		}

		System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings ();
		// DTDs are allowed, but with no resolver no external resources are fetched while parsing.
		settings.ProhibitDtd = false;
		settings.XmlResolver = null;
        NetworkConfigData networkConfigData = NetworkConfigData.LoadFromPlist (new ElneFen.Data.PList(System.Xml.XmlReader.Create(new System.IO.StringReader(www.text.Trim()), settings)));
        int version = ElneFen.Version.ParseVersion(ApplicationMain.ClientVersion);
        ServerConfigData serverConfigData = networkConfigData.GetConfig (version);

        // Set before the state checks, so it is null when no config matches.
        PelbeLor.Library.TMonoSingleton<UIManager>.Instance.StoreURL = null == serverConfigData ? null : serverConfigData.storeURL;

        string notice = networkConfigData.GetSystemNotice(version);
        ServerStateType state = networkConfigData.GetServerState (version);
        // Invalid, close and maintenance states forbid play. Live only shows a non-empty notice,
        // and any other state does nothing here.
        switch (state) 
        {
            case ServerStateType.kInvalid: 	  displayPopup ("Unknown error", BPMessageType.kOk, getQuitApplicationAction(), getQuitApplicationAction()); 
                    m_canPlay = false; 
                    break;

            case ServerStateType.kClose: 	  displayPopup (string.IsNullOrEmpty(notice) ? SystemString.kServerClosed : notice, BPMessageType.kOk, getQuitApplicationAction(), getQuitApplicationAction()); 
                    m_canPlay = false; 
                    break;

            case ServerStateType.kMaintenance:  displayMaintenancePopup(string.IsNullOrEmpty(notice) ? SystemString.kServerMaintenance : notice); 
                m_canPlay = false;
                break;

            case ServerStateType.kLive: 	  if (string.Empty != notice) 
		                                          displayPopup (notice, BPMessageType.kOk, null, null);
                                                  break;
		}

        // A client older than every configured version gets no config, so it goes no further.
        if (null == serverConfigData)
            yield break;

        NetworkConfig.RequestUrl = serverConfigData.request;
        NetworkConfig.AssetBundleDownloadPath = serverConfigData.assetBundle;
        NetworkConfig.AssetBundleDownloadSecondPath = serverConfigData.assetBundle_china;
        // japanLive comes from the matched config's own status, not the top-level one.
        BPClient.Logic.StringBagStorage.IsJapanLanguageEnabled = serverConfigData.status.japanLive;

        // A 1.2.3 client parses to 10203, and with minClientVersion 1.3.0 parsed to 10300 it must
        // update. OK opens the store and quits, Close quits, and loaded still becomes true.
        if (version < serverConfigData.status.minClientVersion)
        {
            m_canPlay = false;
            Action goStore = delegate
            {
                Application.OpenURL(serverConfigData.storeURL);
                quitApplication();
            };
            displayPopup(PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.update"), BPMessageType.kOk, goStore, quitApplication, PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("error.message.update.button"));
        }

		loaded = true;

		yield return null;
	}

    /// <summary>
    /// Empty button labels fall back to the localized OK and Close strings.
    /// </summary>
    private void displayPopup(string message, BPMessageType messageType, Action okayButtonAction, Action cancelButtonAction, string okayButtonString = null, string cancelButtonString = null)
    {
        if (null != DisplayAlertPopup)
        {
            if (string.IsNullOrEmpty (okayButtonString))
                okayButtonString= PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.ui.ok");

            if (string.IsNullOrEmpty (cancelButtonString))
                cancelButtonString = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.ui.close");

            DisplayAlertPopup (new BPMessagePopupData{ message = message, messageType = messageType, okayButtonString = okayButtonString, cancelButtonString = cancelButtonString, okayButtonAction = okayButtonAction, cancelButtonAction = cancelButtonAction });
        }
    }

    /// <summary>
    /// Wraps quitApplication in a new delegate on each call.
    /// </summary>
    private Action getQuitApplicationAction()
    {
        return delegate
        {
            quitApplication ();
        };
    }

    private void displayMaintenancePopup(string message)
    {
        if (null != DisplayAlertPopup)
        {
            // OK opens a fixed web page then quits; Cancel quits.
            DisplayAlertPopup (new BPMessagePopupData {
                message = message, messageType = BPMessageType.kOkAndCancel,
                okayButtonString = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("error.message.maintanance.info"),
                cancelButtonString = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString ("common.ui.close"),
                okayButtonAction = delegate
                {
                    Application.OpenURL("https://www.facebook.com/ExamplePuzzle");
                    quitApplication();
                },
                cancelButtonAction = getQuitApplicationAction()
            });
        }
    }

    private void quitApplication()
    {
        Application.Quit ();
    }
}

/// <summary>
/// Fallback messages used when the server gives no notice.
/// </summary>
internal class SystemString
{
	public static readonly string kServerClosed = "Server Closed.";
    public static readonly string kServerMaintenance = "Maintenance Mode.";
}
