// Stand-in for SQLite4Unity3d (a Unity fork of sqlite-net): the connection hands on to sqlite-net-pcl (namespace SQLite),
// which gives Table<T>, CreateTable<T>, Get<T>, InsertOrReplace, InsertAll, DeleteAll<T>, DropTable<T> and CreateCommand.
namespace SQLite4Unity3d
{
	[System.Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 1, ReadWrite = 2, Create = 4, NoMutex = 0x8000, FullMutex = 0x10000, SharedCache = 0x20000, PrivateCache = 0x40000,
	}

	public class SQLiteConnection : SQLite.SQLiteConnection
	{
		public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = false)
			: base(databasePath, storeDateTimeAsTicks) { }

		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
			: base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks) { }
	}
}
