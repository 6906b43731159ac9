using System.IO;
using SQLite4Unity3d;
using UnityEngine;

/// <summary>
/// The game's local database (one SQLite file under the persistent data path).
/// </summary>
public static class SQLiteUtil
{
    private const string DbFileName = "pagamo.db";

    private static SQLiteConnection _connection;

    private static string DbPath => Path.Combine(Application.persistentDataPath, DbFileName);

    public static SQLiteConnection GetConnection()
    {
        return _connection ?? (_connection = new SQLiteConnection(DbPath));
    }

    public static void DestroyAllDb()
    {
        _connection?.Close();
        _connection = null;
        if (File.Exists(DbPath))
        {
            File.Delete(DbPath);
        }
    }
}
