using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace EvbeDor.Analytics
{
    /// <summary>The local tracking files: one CSV file a tracking kind, under the persistent folder.</summary>
    public static class AnalyticsFileManager
    {
        private static string PathOf(string fileKey)
        {
            return Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "tracking")).FullName, fileKey + ".csv");
        }

        public static string getStringForDate()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd");
        }

        public static string getStringForTime()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Writes the file anew with this one line.</summary>
        public static void Save(string fileKey, string content)
        {
            File.WriteAllText(PathOf(fileKey), content + "\n");
        }

        public static void Append(string fileKey, string content)
        {
            File.AppendAllText(PathOf(fileKey), content + "\n");
        }

        /// <summary>Replaces the line of a track point (its third field), or adds it.</summary>
        public static void Modify(string fileKey, string trackpoint, string content)
        {
            string path = PathOf(fileKey);
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string field = "\"" + trackpoint.Replace("\"", "\"\"") + "\"";
            int index = lines.FindIndex(l => l.Split(',').ElementAtOrDefault(2) == field);
            if (index >= 0)
            {
                lines[index] = content;
            }
            else
            {
                lines.Add(content);
            }
            File.WriteAllLines(path, lines);
        }
    }
}
