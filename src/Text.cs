/*
 * Keeps localized strings read from a parsed text datasheet, one dictionary per language column.
 * Get serves the selected language's dictionary and returns the key itself when no text exists. A
 * sheet must be loaded before ChangeLanguage, since both methods set m_currentText by indexing
 * s_allTexts with the language's enum name, which throws if that column was never loaded. Later
 * sheets only add keys not yet present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

/// <summary>
/// <Para>Class Text : for string localization.</Para>
/// </summary>
public static class Text
{
    static int m_textLength = 0;

    static Dictionary<string, string> m_currentText = new Dictionary<string, string> ();

    static Dictionary<string, Dictionary<string, string>> s_allTexts = new Dictionary<string, Dictionary<string, string>> ();

    static Language s_language = Language.ENGLISH;

    static string s_languageIOSFormat = "en";

    public static Language Language
    {
        get 
        { 
            return s_language; 
        }
    }

    public static string LanguageISOFormat
    {
        get 
        {
            return s_languageIOSFormat; 
        }
    }

    public static int Size ()
    {
        // Counts every row of the last loaded sheet, header row included, not the number of keys
        // stored.
        return m_textLength;
    }

    /// <summary>
    /// Returns the index of the first numbered key (key01, key02, ...) that has no text,
    /// i.e. one more than the number of consecutive numbered texts found.
    /// </summary>
    public static int SizeByKey (string key)
    {
        int size = 0;
        string tempString = string.Empty;

        for (int i = 0;; i++) {
            string tempKey = string.Format ("{0}{1:D2}", key, i + 1);
            tempString = Get (tempKey);
            // Get returns the key when there is no text, so this stops at the first gap. With
            // tip01 and tip02 present and tip03 absent, it returns 3. A text equal to its own key
            // also counts as a gap.
            if (string.Equals (tempString, tempKey)) {
                size = i + 1;
                break;
            }
        }
        return size;
    }

    /// <summary>
    /// Get the specified string  by key. 
    /// </summary>
    /// <param name="key">Key of text.</param>
    public static string Get (string key)
    {
        if (m_currentText.ContainsKey (key)) {
            return m_currentText [key];
        }
        return key;
    }

    public static void ChangeLanguage (string language)
    {
        // Matches enum names, not ISO codes. Any other string, including null, falls back to
        // English.
        if (language == Language.ENGLISH.ToString ()) {
            s_language = Language.ENGLISH;
            s_languageIOSFormat = "en";
        } else if (language == Language.TRADITIONALCHINESE.ToString ()) {
            s_language = Language.TRADITIONALCHINESE;
            s_languageIOSFormat = "zh-HANT";
        } else if (language == Language.SIMPLIFIEDCHINESE.ToString ()) {
            s_language = Language.SIMPLIFIEDCHINESE;
            s_languageIOSFormat = "zh-HANS";
        } else if (language == Language.RUSSIAN.ToString ()) {
            s_language = Language.RUSSIAN;
            s_languageIOSFormat = "ru";
        } else if (language == Language.ITALIAN.ToString ()) {
            s_language = Language.ITALIAN;
            s_languageIOSFormat = "it";
        } else if (language == Language.SPANISH.ToString ()) {
            s_language = Language.SPANISH;
            s_languageIOSFormat = "es";
        } else {
            s_language = Language.ENGLISH;
            s_languageIOSFormat = "en";
        }

        m_currentText = s_allTexts [s_language.ToString ()];
    }

    public static void LoadBasicLocalizedTextFromDisk ()
    {
        // The as cast yields null if the resource is not a TextAsset, and
        // LoadLocalizedTextFromDisk then throws when it reads text.
        TextAsset textDatasheet = Service.Get<AssetService> ().LoadFromResource (string.Empty, "Text_Datasheet_Basic") as TextAsset;
        LoadLocalizedTextFromDisk (textDatasheet);
    }

    public static void LoadLocalizedTextFromDisk (TextAsset textDatasheet)
    {
        List<List<string>> strStringList = textDatasheet.text.Parse ();

        m_textLength = strStringList.Count;

        // Row 0 holds the language headers, column 1 the key, and columns 3 onward the texts.
        // Columns 0 and 2 are not read, and a row with three or fewer cells adds nothing. A header
        // must read like an enum name, such as ENGLISH, for ChangeLanguage to reach it.
        for (int index = 1; index < strStringList.Count; index++) {
            for (int columnIndex = 3; columnIndex < strStringList [index].Count; columnIndex++) {
                string language = strStringList [0] [columnIndex].Trim ();
                string key = strStringList [index] [1].Trim ();
                string text = strStringList [index] [columnIndex].Trim ();

                if (s_allTexts.ContainsKey (language)) {
                    // The first text for a key wins, and repeats within a sheet or from a later
                    // sheet are dropped.
                    if (!s_allTexts [language].ContainsKey (key)) {
                        s_allTexts [language].Add (key, text);
                    }
                } else {
                    Dictionary<string, string> temp = new Dictionary<string, string> ();
                    temp.Add (key, text);
                    s_allTexts.Add (language, temp);
                }
            }
        }

        m_currentText = s_allTexts [s_language.ToString ()];
    }
}
