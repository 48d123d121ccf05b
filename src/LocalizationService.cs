using EvbeDor;
using UnityEngine;

/// <summary>Localized texts for the code that asks the service by this name: they come from SqlText.</summary>
public class LocalizationService : Service
{
    public string GetLocalizedText(string key, GameObject refObj)
    {
        return Get<SqlText>().LoadSqlText(key, refObj);
    }
}
