/*
 * Boots the application. Awake starts the native bridge and subscribes to its three country-code
 * events. The Start coroutine then creates the manager singletons in a fixed order, requests the
 * country code, reads the client version from a bundled text file and sends it as a tag, plays the
 * logo splash, and finally switches to the login scene. The country-code handlers share
 * m_countryCodeType, which ranks sources so that a network code beats a SIM code and a SIM code
 * beats a device code. Logos fade in and out one after another, each waiting for the previous one
 * to finish.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using PelbeLor.Library;
using PelbeLor.Native;
using DG.Tweening;
using System.IO;

/// <summary>
/// Main application.
/// </summary>
public class ApplicationMain : MonoBehaviour 
{
    public static string ClientVersion;
    public static string CountryCode;

    /// <summary>
    /// Order matters because the handlers compare values with &gt;=. Network (0) is the strongest
    /// source, and Nothing (3) means no code has been stored yet.
    /// </summary>
    private enum CountryCodeType
    {
        Network,
        Sim,
        Device,
        Nothing
    };

    private CountryCodeType m_countryCodeType = CountryCodeType.Nothing;

    public Image[] m_logos;
    public float m_logoFadeInTime = 1.0f;
    public float m_logoShowTime = 1.0f;
    public float m_logoFadeOutTime = 1.0f;

    public bool ResetUserData;

    private IEnumerator Start()
    {
        Input.multiTouchEnabled = false;
        // SetCapacity's second argument reserves room for one sequence alongside the 200 tweeners.
        DOTween.Init(true, true, LogBehaviour.Default).SetCapacity(200, 1); // 미리 200개 만큼 준비를해놓음.

        TMonoSingleton<LocalizationManager>.Create();
        TMonoSingleton<QualityManager>.Create();
        // Framerate is applied as soon as QualityManager exists, before the remaining managers are
        // created.
        TMonoSingleton<QualityManager>.Instance.ApplyFramerate();
        TMonoSingleton<ResourceManager>.Create();

        TMonoSingleton<UserManager>.Create();
        // Resetting happens right after UserManager is created and before LogicDataManager and the
        // later managers are created.
        if (ResetUserData== true)
        {
            TMonoSingleton<UserManager>.Instance.ResetUserData();
        }

        TMonoSingleton<LogicDataManager>.Create();
        TMonoSingleton<UpdateManager>.Create();
        TMonoSingleton<SystemManager>.Create();

        TMonoSingleton<SceneManager>.Create();
        TMonoSingleton<SoundManager>.Create();
        TMonoSingleton<UIManager>.Create();

        // SetCountryCode waits only a single frame after its requests. The handlers stay
        // subscribed until OnDestroy, so a code that arrives later still updates CountryCode.
        yield return StartCoroutine(SetCountryCode());
        yield return StartCoroutine(ReadClientVersion());
        // If Version.txt failed to load, ClientVersion is still unset here, and that value is what
        // gets sent.
        OneSignal.SendTag("client_version", ClientVersion);

        if (m_logos == null || m_logos.Length == 0)
        {
            yield return Yielders.WaitForSeconds(2.0f);
        }
        else
        {
            for (int i = 0; i < m_logos.Length; i++)
            {
                if (m_logos[i] != null)
                {
                    // Every logo is made transparent white first, so none is visible while earlier
                    // logos are still fading.
                    m_logos[i].color = new Color(1.0f, 1.0f, 1.0f, 0);
                }
            }

            for (int i = 0; i < m_logos.Length; i++)
            {
                if (m_logos[i] != null)
                {
                    yield return StartCoroutine(FadeAction(m_logoFadeInTime,
                        m_logoShowTime, m_logoFadeOutTime, m_logos[i]));
                }
            }
        }

        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kLogin);
    }

    private void Awake()
    {
        // 네이티브 클래스 먼저 불러오기
        DraberoNative.Init();

        // Subscribing in Awake attaches the handlers before Start issues the country-code
        // requests.
        DraberoNative.Instance.OnNetworkContryIsoEvent += setNetworkCountryIso;
        DraberoNative.Instance.OnSimCountryIsoEvent += setSimCountryIsoEvent;
        DraberoNative.Instance.OnDeviceCountryIsoEvent += setDeviceCountryIsoEvent;
    }

    private void OnDestroy()
    {
        DraberoNative.Instance.OnNetworkContryIsoEvent -= setNetworkCountryIso;
        DraberoNative.Instance.OnSimCountryIsoEvent -= setSimCountryIsoEvent;
        DraberoNative.Instance.OnDeviceCountryIsoEvent -= setDeviceCountryIsoEvent;
    }

    private IEnumerator SetCountryCode()
    {
        DraberoNative.Instance.GetNetworkContryIso();
        DraberoNative.Instance.GetSimCountryIso();
        DraberoNative.Instance.GetDeviceCountryIso();

        yield return null;
    }

    private void setNetworkCountryIso(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return;
        }

        CountryCode = code.ToUpper();
        m_countryCodeType = CountryCodeType.Network;
    }

    private void setSimCountryIsoEvent(string code)
    {
        if (string.IsNullOrEmpty(code))
        {
            return;
        }

        // Passes when the stored source is Sim, Device or Nothing, so a SIM code never replaces a
        // network code. Example: network reports "kr", then SIM reports "jp". The type is Network
        // (0), 0 >= 1 fails, and CountryCode stays "KR".
        if (m_countryCodeType >= CountryCodeType.Sim)
        {
            CountryCode = code.ToUpper();
            m_countryCodeType = CountryCodeType.Sim;
        }
    }

    private void setDeviceCountryIsoEvent(string code)
    {
        // Only Nothing satisfies this, so a device code is stored only when neither network nor
        // SIM has supplied one.
        if (m_countryCodeType >= CountryCodeType.Nothing)
        {
            CountryCode = code.ToUpper();
            m_countryCodeType = CountryCodeType.Device;
        }
    }

    private IEnumerator ReadClientVersion()
    {
        string filePath;
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android the streaming assets sit inside the APK, so the path uses the jar:file
            // scheme with the "!/assets/" entry.
            filePath = "jar:file://" + Application.dataPath + "!/assets/Version.txt";
        }
        else
        {
            filePath = "file://" + Path.Combine(Application.streamingAssetsPath, "Version.txt");
        }

        var localFile = new WWW(filePath);
        yield return localFile;

        // On error ClientVersion keeps whatever value it held before.
        if (string.IsNullOrEmpty(localFile.error))
        {
            ClientVersion = localFile.text;
        }
        localFile.Dispose();
    }

    private IEnumerator FadeAction(float fadeInTime, float showTime, float fadeOutTime, Image logo)
    {
        // A zero duration would divide by zero in the alpha step below, so it falls back to one
        // second. showTime is used as given.
        if (Mathf.Approximately(fadeInTime, 0))
        {
            fadeInTime = 1.0f;
        }

        if (Mathf.Approximately(fadeOutTime, 0))
        {
            fadeOutTime = 1.0f;
        }

        var alpha = 0.0f;

        // In
        while (alpha < 1.0f)
        {
            // Alpha rises by deltaTime / fadeInTime each frame. With fadeInTime 0.5 at 60 frames
            // per second that is about 0.033 per frame, reaching 1 after about 30 frames; the last
            // step may overshoot past 1.
            alpha += (1.0f / fadeInTime) * Time.deltaTime;
            logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
            yield return null;
        }

        yield return Yielders.WaitForSeconds(showTime);

        // The fade-out starts from wherever the fade-in stopped and ends once alpha reaches zero
        // or below.
        while (alpha > 0)
        {
            alpha -= (1.0f / fadeOutTime) * Time.deltaTime;
            logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, alpha);
            yield return null;
        }
    }
}
