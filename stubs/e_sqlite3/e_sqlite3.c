/*
 * Stand-in for the one entry point of the invoicing software's encrypting SQLite build that
 * Debian's libsqlite3.so.0 lacks: sqlite3_key, which System.Data.SQLite calls for a connection
 * string's Password. Every other e_sqlite3 call goes to libsqlite3.so.0
 * (System.Data.SQLite.dll.config). There is no codec here: the key is taken and the file is read
 * as plain SQLite, so a file that really is encrypted fails at its first read with SQLite's own
 * "file is not a database".
 */
int sqlite3_key(void *db, const void *key, int length)
{
    return db ? 0 : 21;    /* SQLITE_OK, or SQLITE_MISUSE without a connection */
}
