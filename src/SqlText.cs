using System.IO;
using EvbeDor;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// The localized texts of the SQLite database (a newer one is downloaded by MTFDownloader). Until one is downloaded,
/// the database is built from the script shipped with the game.
/// </summary>
public class SqlText : Service
{
    private SqliteConnection m_connection;

    void Awake()
    {
        ConfigureDb(GameConstant.SQLITE_DB_FILE_NAME);
    }

    /// <summary>Opens the database file of the persistent folder, building it first when it isn't there.</summary>
    public void ConfigureDb(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        bool build = !File.Exists(path);
        if (m_connection != null)
        {
            m_connection.Dispose();
        }
        m_connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        m_connection.Open();
        if (build)
        {
            TextAsset script = (TextAsset)Resources.Load("localization");
            using (SqliteCommand command = new SqliteCommand(script.text, m_connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>The text of a key in the current language; the key itself when there is none.</summary>
    public string LoadSqlText(string key, GameObject refObj)
    {
        using (SqliteCommand command = new SqliteCommand("SELECT text FROM localization WHERE key = $key AND language = $language", m_connection))
        {
            command.Parameters.AddWithValue("$key", key);
            command.Parameters.AddWithValue("$language", Text.Language.ToString());
            return command.ExecuteScalar() as string ?? key;
        }
    }

    void OnDestroy()
    {
        m_connection.Dispose();
    }
}
