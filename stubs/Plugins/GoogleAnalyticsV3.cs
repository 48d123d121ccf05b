// Plain stand-in for the Google Analytics v3 plug-in, not the plug-in itself: the hit builders keep what is set on
// them, and each Log* call writes the hit to the log as one line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    private static GoogleAnalyticsV3 s_instance;

    /// <summary>The tracker, created on a kept object the first time it is asked for (or after it was destroyed).</summary>
    public static GoogleAnalyticsV3 getInstance()
    {
        if (s_instance == null)
        {
            var go = new GameObject("GoogleAnalyticsV3");
            DontDestroyOnLoad(go);
            s_instance = go.AddComponent<GoogleAnalyticsV3>();
        }
        return s_instance;
    }

    public void LogScreen(string title) => PluginLog.Call("GoogleAnalytics", nameof(LogScreen), title);
    public void LogEvent(EventHitBuilder builder) => PluginLog.Call("GoogleAnalytics", nameof(LogEvent), builder);
    public void LogTransaction(TransactionHitBuilder builder) => PluginLog.Call("GoogleAnalytics", nameof(LogTransaction), builder);
}

/// <summary>Keeps the values set on a hit, in the order they were first set; prints them as "name value, ...".</summary>
public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    private readonly OrderedDictionary<string, object> m_values = new OrderedDictionary<string, object>();

    protected T Set(string name, object value)
    {
        m_values[name] = value;
        return (T)this;
    }

    public override string ToString() => string.Join(", ", m_values.Select(v => v.Key + " " + PluginLog.Format(v.Value)));
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public EventHitBuilder SetEventCategory(string eventCategory) => Set("category", eventCategory);
    public EventHitBuilder SetEventAction(string eventAction) => Set("action", eventAction);
    public EventHitBuilder SetEventLabel(string eventLabel) => Set("label", eventLabel);
    public EventHitBuilder SetEventValue(long eventValue) => Set("value", eventValue);
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    public TransactionHitBuilder SetTransactionID(string transactionID) => Set("transaction", transactionID);
    public TransactionHitBuilder SetAffiliation(string affiliation) => Set("affiliation", affiliation);
    public TransactionHitBuilder SetRevenue(double revenue) => Set("revenue", revenue);
    public TransactionHitBuilder SetTax(double tax) => Set("tax", tax);
    public TransactionHitBuilder SetShipping(double shipping) => Set("shipping", shipping);
    public TransactionHitBuilder SetCurrencyCode(string currencyCode) => Set("currency", currencyCode);
}
