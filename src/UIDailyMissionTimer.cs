/*
 * Drives a countdown label that is redrawn once per second. Depending on timerType, the time comes
 * from the daily reset hour in game constants, or from the mission or daily-reward expiry in
 * ClientDataManager. Each string is formatted through the string bag entry named by stringBagKey.
 * When the watched deadline passes, refreshAction is invoked.
 */
using ElneFen.Data;
using PelbeLor.Library;
using System;
using UnityEngine;
using UnityEngine.Events;
#nullable enable
public class UIDailyMissionTimer : MonoBehaviour
{

    public enum TimerType
    {
        None,
        DailyRefreshTime,
        Mission,
        Roulette
    }

    /// <summary>
    /// stringBagKey must name a format string that takes hours, minutes and seconds as its three
    /// arguments.
    /// </summary>
    private const float refreshTime = 1f;
    public string stringBagKey;
    private float refreshRemainTime;

    public TimerType timerType = TimerType.DailyRefreshTime;
    private TMPro.TextMeshProUGUI? target;
    public UnityEvent? refreshAction;
    
    public DateTime ExpireTimeFromServer;

    /// <summary>
    /// The next daily reset seen on the previous tick. DateTime.MinValue means no tick has happened
    /// yet.
    /// </summary>
    private DateTime prevResetTime = DateTime.MinValue;
    
    // Start is called before the first frame update
    void Start()
    {
        if(null == target)
        {
            // target is looked up on the same GameObject. If there is no TextMeshProUGUI there,
            // Update keeps ticking but writes nothing.
            target = this.GetComponent<TMPro.TextMeshProUGUI>();
        }
    }

    void OnEnable()
    {
        // Resetting to zero makes the first Update after enabling redraw at once instead of
        // waiting a second.
        this.refreshRemainTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        refreshRemainTime -= Time.deltaTime;
        if (refreshRemainTime < 0)
        {
            // Adding one second instead of resetting keeps the ticks aligned even when a frame
            // overshoots.
            refreshRemainTime += 1;
            if (null != target)
            {
                if (this.timerType == TimerType.DailyRefreshTime)
                {
                    target.text = MakeTimeString();
                }else if (this.timerType == TimerType.Roulette)
                {
                    target.text = MakeRouletteTimeString();
                }
                else
                {
                    // Both None and Mission fall through to the mission countdown.
                    target.text = MakeMissionTimeString();
                }
            }
        }
    }

    string MakeTimeString()
    {
        var refreshTime = LogicDataManager.Instance.GameConstantsDataStorage.GameConstantsData.DailyRefreshTime;
        var lastResetTime = ElneFen.Data.TimeUtility.CalculateLastHourResetTime(DateTime.UtcNow, refreshTime);
        // One day is added to the last reset, so the countdown targets the next reset. The
        // remaining time is then under a day, and only Hours, Minutes and Seconds are formatted.
        lastResetTime = lastResetTime.AddDays(1);
        var now = DateTime.UtcNow;
        var elapse = lastResetTime - now;
        // A change in the next reset's day means the reset boundary was crossed since the last
        // tick. The first tick only records the value and never fires.
        if (prevResetTime != DateTime.MinValue && prevResetTime.Day != lastResetTime.Day && refreshAction != null)
        {
            refreshAction.Invoke();
        }

        prevResetTime = lastResetTime;
        
        return string.Format(LogicDataManager.Instance.StringBagStorage.GetString(stringBagKey), elapse.Hours, elapse.Minutes, elapse.Seconds);
    }
    
    private string MakeMissionTimeString()
    {
        var elapse = ClientDataManager.Instance.MissionExpireTime - DateTime.UtcNow;
        
        // The action fires on every one-second tick for as long as the stored expiry stays in the
        // past.
        if (DateTime.UtcNow > ClientDataManager.Instance.MissionExpireTime && refreshAction != null)
        {
            refreshAction.Invoke();
        }
        
        return string.Format(LogicDataManager.Instance.StringBagStorage.GetString(stringBagKey), 
            elapse.Days * 24 + elapse.Hours, 
            elapse.Minutes, 
            elapse.Seconds);
    }
    
    private string MakeRouletteTimeString()
    {
        var elapse = ClientDataManager.Instance.DailyRewardExpireTime - DateTime.UtcNow;

        if (DateTime.UtcNow > ClientDataManager.Instance.DailyRewardExpireTime && refreshAction != null)
        {
            refreshAction.Invoke();
        }
        
        return string.Format(LogicDataManager.Instance.StringBagStorage.GetString(stringBagKey), 
            elapse.Days * 24 + elapse.Hours, 
            elapse.Minutes, 
            elapse.Seconds);
    }
}
