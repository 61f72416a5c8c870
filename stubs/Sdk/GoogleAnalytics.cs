// Stand-in for the Google Analytics plug-in for Unity (GoogleAnalyticsV4, EventHitBuilder): the
// members the game calls. Events are recorded in GoogleAnalyticsV4.SentEvents and sent nowhere.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    /// <summary>The tracker; set when the component wakes, as the plug-in does.</summary>
    public static GoogleAnalyticsV4 instance;

    /// <summary>Every event logged, in order.</summary>
    public static readonly List<EventHitBuilder> SentEvents = new List<EventHitBuilder>();

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(instance);
    }

    public void LogEvent(EventHitBuilder builder)
    {
        SentEvents.Add(builder);
    }
}

public class EventHitBuilder
{
    private string m_eventAction;
    private string m_eventLabel;

    public string GetEventAction()
    {
        return m_eventAction;
    }

    public string GetEventLabel()
    {
        return m_eventLabel;
    }

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        m_eventAction = eventAction;
        return this;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        m_eventLabel = eventLabel;
        return this;
    }

    public EventHitBuilder SetEventValue(long eventValue)
    {
        return this;
    }

    public EventHitBuilder SetCustomDimension(int dimensionNumber, string value)
    {
        return this;
    }

    public EventHitBuilder SetCustomMetric(int metricNumber, string value)
    {
        return this;
    }
}
