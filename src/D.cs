using UnityEngine;

/// <summary>Handler of the events that pass their arguments as one object array.</summary>
public delegate void GalnovoAction(object[] param);

/// <summary>The game's log.</summary>
public static class D
{
    public static void Log(object message, bool flag = false)
    {
        Debug.Log(message);
    }

    public static void Warn(object message, bool flag = false)
    {
        Debug.LogWarning(message);
    }

    public static void Error(object message, bool flag = false)
    {
        Debug.LogError(message);
    }
}
