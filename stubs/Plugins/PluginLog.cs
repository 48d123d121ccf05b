// Shared by the plain plug-in stand-ins in this folder (part of no plug-in): writes one call to the log as one line.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

internal static class PluginLog
{
    /// <summary>Logs "[plugin] call(arg, ...)": strings quoted, booleans and numbers as in C# source.</summary>
    public static void Call(string plugin, string call, params object[] args)
    {
        Debug.Log("[" + plugin + "] " + call + "(" + string.Join(", ", args.Select(Format)) + ")");
    }

    public static string Format(object value) => value switch
    {
        null => "null",
        string s => "\"" + s + "\"",
        bool b => b ? "true" : "false",
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };
}
