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
    private string m_eventCategory = string.Empty;
    private string m_eventAction = string.Empty;
    private string m_eventLabel = string.Empty;
    private long m_eventValue;
    private readonly Dictionary<int, string> m_customDimensions = new Dictionary<int, string>();
    private readonly Dictionary<int, string> m_customMetrics = new Dictionary<int, string>();

    public string GetEventCategory()
    {
        return m_eventCategory;
    }

    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        if (eventCategory != null)
        {
            m_eventCategory = eventCategory;
        }
        return this;
    }

    public string GetEventAction()
    {
        return m_eventAction;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        if (eventAction != null)
        {
            m_eventAction = eventAction;
        }
        return this;
    }

    public string GetEventLabel()
    {
        return m_eventLabel;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        if (eventLabel != null)
        {
            m_eventLabel = eventLabel;
        }
        return this;
    }

    public long GetEventValue()
    {
        return m_eventValue;
    }

    public EventHitBuilder SetEventValue(long eventValue)
    {
        m_eventValue = eventValue;
        return this;
    }

    public Dictionary<int, string> GetCustomDimensions()
    {
        return m_customDimensions;
    }

    public EventHitBuilder SetCustomDimension(int dimensionNumber, string value)
    {
        m_customDimensions[dimensionNumber] = value;
        return this;
    }

    public Dictionary<int, string> GetCustomMetrics()
    {
        return m_customMetrics;
    }

    public EventHitBuilder SetCustomMetric(int metricNumber, string value)
    {
        m_customMetrics[metricNumber] = value;
        return this;
    }
}
