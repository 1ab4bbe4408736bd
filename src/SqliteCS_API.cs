/*
 * Declares the native SQLite functions the program calls, through P/Invoke into the library named
 * sqlite3, with empty structs for SQLite's opaque handle types so they are only ever used as
 * pointers. The constants are the SQLite codes the program passes or checks.
 */
using System.Runtime.InteropServices;

/********************************************************************
	purpose:	The calls made to the native SQLite C API
*********************************************************************/

struct sqlite3 { }          // Opaque database handle
struct sqlite3_stmt { }     // Opaque prepared statement

static unsafe class SqliteCS_API
{
    public const int SQLITE_OK = 0;
    public const int SQLITE_ROW = 100;
    public const int SQLITE_OPEN_READONLY = 0x00000001;

    [DllImport("sqlite3")]
    public static extern int sqlite3_open_v2([MarshalAs(UnmanagedType.LPUTF8Str)] string filename, sqlite3** ppDb, int flags, byte* zVfs);

    [DllImport("sqlite3")]
    public static extern int sqlite3_close(sqlite3* db);

    [DllImport("sqlite3")]
    public static extern int sqlite3_prepare_v2(sqlite3* db, [MarshalAs(UnmanagedType.LPUTF8Str)] string zSql, int nByte, sqlite3_stmt** ppStmt, byte** pzTail);

    [DllImport("sqlite3")]
    public static extern int sqlite3_step(sqlite3_stmt* pStmt);

    [DllImport("sqlite3")]
    public static extern byte* sqlite3_column_text(sqlite3_stmt* pStmt, int iCol);

    [DllImport("sqlite3")]
    public static extern int sqlite3_column_int(sqlite3_stmt* pStmt, int iCol);

    [DllImport("sqlite3")]
    public static extern int sqlite3_finalize(sqlite3_stmt* pStmt);

    [DllImport("sqlite3")]
    public static extern byte* sqlite3_errmsg(sqlite3* db);
}
