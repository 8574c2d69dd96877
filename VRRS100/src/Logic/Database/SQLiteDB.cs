using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using static VRRS100.VR_RS100;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Sys;
using static VRRS100.Logic.Sys.Notification;

namespace VRRS100.Logic.Database
{
    /// <summary>
    /// データベース管理
    /// </summary>
    public class SQLiteDB : IDisposable
    {
        //--------------------
        // 定義
        //--------------------
        /// <summary>
        /// SQLite機能戻りコード
        /// </summary>
        public enum TypeSqliteErrorCode : long
        {
            /// <summary>
            /// Zero is the only success value; every failure code below is 100 or above, so callers
            /// compare against Success rather than testing a range.
            /// </summary>
            Success = 0,

            /// <summary>
            /// Returned by the catch-all handlers. In the table methods this includes SQLite errors
            /// that ExecuteReader rethrows into their own catch, NullReferenceException from null
            /// arguments, and a null ExecuteScalar result.
            /// </summary>
            ErrorException = 100,
            /// <summary>
            /// Produced where a SQLiteException has its own catch clause: ConnectionOpen, the
            /// transaction methods and the Execute helpers that return a code. Table methods pass
            /// it on when a helper returns it.
            /// </summary>
            ErrorSqlException = 101,
            /// <summary>
            /// ConnectionOpen returns this for a null or empty name, and for any name other than
            /// the two file constants below.
            /// </summary>
            ErrorFileUnKnown = 102,
            /// <summary>
            /// CheckStatus returns this when _connection is null or Closed. That covers calls
            /// before ConnectionOpen, after ConnectionClose, and after an Open that threw.
            /// </summary>
            ErrorClose = 103,
            /// <summary>
            /// CheckStatus(true) returns this when no transaction is open. Examples are an insert
            /// without BeginTransaction, or a second Commit.
            /// </summary>
            ErrorCloseTransaction = 104,
            /// <summary>
            /// ExecuteNonQueryInsert returns this when the rowid query yields no row, leaving its
            /// -1 sentinel untouched.
            /// </summary>
            ErrorLastId = 105,
            /// <summary>
            /// SelectTableJsonList returns this once reading has run longer than
            /// SELECT_JSON_TIMEOUT milliseconds.
            /// </summary>
            ErrorTimeout = 106,
            ErrorFileExist = 107,
            ErrorData = 108,
        }

        //--------------------
        // 定数
        //--------------------
        /// <summary>
        /// 最終追加レコードID取得
        /// </summary>
        private static string SQL_LAST_INSERT_ID = "SELECT LAST_INSERT_ROWID();";

        /// <summary>
        /// 最適化
        /// </summary>
        private const string SQL_VACUUM = "VACUUM;";

        /// <summary>
        /// テーブル取得
        /// </summary>
        private const string SQL_SELECT_TABLE = "SELECT {0} FROM {1}";

        /// <summary>
        /// JSON取得時間上限(ミリ秒)
        /// </summary>
        public const long SELECT_JSON_TIMEOUT = 30000;

        //--------------------
        // メンバー変数
        //--------------------
        /// <summary>
        /// コネクションインスタンス
        /// </summary>
        private SQLiteConnection _connection = null;

        /// <summary>
        /// トランザクションインスタンス
        /// </summary>
        private SQLiteTransaction _transaction = null;

        //--------------------
        // パブリック
        //--------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SQLiteDB()
        {
            // Both fields start null, so any call before ConnectionOpen is stopped by CheckStatus
            // with ErrorClose before it touches a connection.
            _connection = null;
            // CheckStatus(true) tests exactly this null, so writes are refused until
            // BeginTransaction stores a transaction here.
            _transaction = null;
        }

        /// <summary>
        /// 解放処理
        /// </summary>
        public void Dispose()
        {
            // リソースの解放は、Disposeパターンで記述する
            Dispose(true);
            // D'tor処理で、Dispose処理を呼び出して２重にURを解放しないように、
            // ガベージコレクションで解放されるのを抑止する。
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// デストラクタ(Idisposable 準拠)
        /// </summary>
        ~SQLiteDB()
        {
            // Dispose(bool) does not branch on its flag. An instance that is never disposed
            // therefore still has its connection disposed here when the finalizer runs.
            Dispose(false);
        }

        //--------------------
        // プロテクト
        //--------------------
        /// <summary>
        /// 解放処理
        /// </summary>
        /// <param name="disposing">true:マネージ＋アンマネージ.false:アンマネージのみ</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the connection whether disposing is true or false. Neither field is reset
            // and _transaction is not disposed, unlike ConnectionClose, which nulls both fields.
            try
            {
                if (null != _connection)
                {
                    // The catch below swallows any exception without logging, so Dispose never
                    // throws.
                    _connection.Dispose();
                }
            }
            catch
            {
                //例外は無視する
            }
        }

        /// <summary>
        /// データベースファイル識別
        /// </summary>
        public const string DATABASE_FILE_SETTING = "setting_caltevex.db";
        /// <summary>
        /// ConnectionOpen places this file under the VoiceToc subfolder. GetDatabaseName returns it
        /// for tables in DATABASE_TABLE_LIST_INDEX, and SelectVersion uses it to choose
        /// t_VersionIndex.
        /// </summary>
        public const string DATABASE_FILE_INDEX = "index_caltevex.db";

        /// <summary>
        /// データベーステーブル識別
        /// </summary>
        public const string DATABASE_TABLE_INDEX = "t_Index";
        /// <summary>
        /// This name, the next three and DATABASE_TABLE_INDEX make up DATABASE_TABLE_LIST_INDEX.
        /// The SQL strings in this class spell table names literally, so changing a constant here
        /// does not change those statements.
        /// </summary>
        public const string DATABASE_TABLE_TR_MANUAL = "t_TranscriptionManual";
        public const string DATABASE_TABLE_USER_WORK = "t_UserWork";
        public const string DATABASE_TABLE_NOTIFICATION = "t_Notification";
        /// <summary>
        /// SelectVersion reads this table when it is given DATABASE_FILE_INDEX.
        /// </summary>
        public const string DATABASE_TABLE_VERSION_INDEX = "t_VersionIndex";
        /// <summary>
        /// Not in DATABASE_TABLE_LIST_INDEX, so GetDatabaseName maps t_User to
        /// DATABASE_FILE_SETTING.
        /// </summary>
        public const string DATABASE_TABLE_USER = "t_User";
        /// <summary>
        /// SelectVersion reads this table for every file name other than DATABASE_FILE_INDEX.
        /// </summary>
        public const string DATABASE_TABLE_VERSION_SETTING = "t_VersionSetting";

        /// <summary>
        /// sqliteインデックスDB テーブル識別
        /// </summary>
        public readonly string[] DATABASE_TABLE_LIST_INDEX = new string[]
        {
            DATABASE_TABLE_INDEX,
            DATABASE_TABLE_TR_MANUAL,
            DATABASE_TABLE_USER_WORK,
            DATABASE_TABLE_NOTIFICATION,
            DATABASE_TABLE_VERSION_INDEX
        };

        /// <summary>
        /// データベース接続
        /// </summary>
        /// <param name="dbFile">データベースファイル名</param>
        /// <param name="password">データベース暗号化キー, nullで暗号化なし</param>
        public TypeSqliteErrorCode ConnectionOpen(string dbFile, string password)
        {
            // Maps the file name to a fixed subfolder, replaces any existing connection, then
            // opens a new one. A null password opens the file without a key; otherwise the
            // password is passed in the connection string.
            try
            {
                // A null or empty name returns straight away without logging, unlike the
                // unrecognised-name case below.
                if ((null == dbFile) || (0 == dbFile.Length))
                {
                    return TypeSqliteErrorCode.ErrorFileUnKnown;
                }

                string path;
                if (dbFile == DATABASE_FILE_INDEX)
                {
                    // Example: with VoicePath "D:\Rec" the path becomes
                    // "D:\Rec\VoiceToc\index_caltevex.db"; the separators are literal backslashes
                    // in the format string.
                    path = string.Format("{0}\\{1}\\{2}", ConfigData.Data.VoicePath, "VoiceToc", dbFile);
                }
                else if (dbFile == DATABASE_FILE_SETTING)
                {
                    // The settings database lives under the Setting subfolder of the same base
                    // path.
                    path = string.Format("{0}\\{1}\\{2}", ConfigData.Data.VoicePath, "Setting", dbFile);
                }
                else
                {
                    // Only the two constant file names are accepted; any other name is logged and
                    // rejected before a connection is created.
                    WriteLog("データベースエラー。ファイル不明。", true);
                    return TypeSqliteErrorCode.ErrorFileUnKnown;
                }

                // Closing first releases the old connection and, through ConnectionClose, clears
                // _transaction. A transaction begun on the previous file cannot carry over to the
                // new one.
                if (null != _connection)
                {
                    ConnectionClose();
                }
                // _connection is replaced before Open. If Open then throws, this unopened object
                // stays in _connection, and later CheckStatus calls report ErrorClose.
                _connection = new SQLiteConnection();

                // Any non-null password, even an empty string, adds a password key to the
                // connection string. Only null leaves it out.
                if (null != password)
                {
                    _connection.ConnectionString
                        = "Data Source=" + path + ";" + "Version=3;" + "password=" + password;
                }
                else
                {
                    _connection.ConnectionString
                        = "Data Source=" + path + ";" + "Version=3;";
                }
                _connection.Open();
            }
            catch (SQLiteException ex)
            {
                // SQLite failures log the provider's message and error code. They are returned as
                // ErrorSqlException so callers can tell them apart from other exception types,
                // which map to ErrorException.
                WriteLog(string.Format("データベースエラー。接続失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。接続失敗。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// データベース切断
        /// </summary>
        public void ConnectionClose()
        {
            // When _connection is already null nothing is closed, but both fields are still
            // cleared below, so a second call has no further effect.
            if (null != _connection)
            {
                try
                {
                    // Close only runs when the state is not Closed; Dispose follows in either
                    // case.
                    if (ConnectionState.Closed != _connection.State)
                    {
                        _connection.Close();
                    }

                    _connection.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure is only logged. The fields below are cleared regardless, so the
                    // object always ends in the state CheckStatus reports as ErrorClose.
                    WriteLog(string.Format("データベースエラー。切断失敗。{0}", ex.Message), true);
                }
            }

            _connection = null;
            // The transaction is neither committed nor rolled back here, only forgotten. The next
            // write must follow a new ConnectionOpen and BeginTransaction.
            _transaction = null;
        }

        /// <summary>
        /// データベーストランザクション開始
        /// </summary>
        public TypeSqliteErrorCode BeginTransaction()
        {
            TypeSqliteErrorCode eRet;

            try
            {
                // Needs only an open connection and does not check whether _transaction is already
                // set. A second call asks the provider for another transaction and, if that
                // succeeds, overwrites the field.
                eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    _transaction = _connection.BeginTransaction();
                }
            }
            catch (SQLiteException ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクション開始失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                eRet = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクション開始失敗。{0}", ex.Message), true);
                eRet = TypeSqliteErrorCode.ErrorException;
            }

            return eRet;
        }

        /// <summary>
        /// データベーストランザクション終了（コミット）
        /// </summary>
        public TypeSqliteErrorCode CommitTransaction()
        {
            TypeSqliteErrorCode eRet;

            try
            {
                // CheckStatus(true) makes Commit fail with ErrorCloseTransaction when no
                // transaction is open, for example after a Rollback or a previous Commit.
                eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    // Commit, Dispose and clearing the field run in that order. If Commit throws,
                    // the catch returns an error and _transaction keeps its object, so a Rollback
                    // can still be attempted.
                    _transaction.Commit();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            catch (SQLiteException ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクションコミット失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                eRet = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクションコミット失敗。{0}", ex.Message), true);
                eRet = TypeSqliteErrorCode.ErrorException;
            }

            return eRet;
        }

        /// <summary>
        /// データベーストランザクション終了（ロールバック）
        /// </summary>
        public TypeSqliteErrorCode RollbackTransaction()
        {
            TypeSqliteErrorCode eRet;
            try
            {
                // Same guard as CommitTransaction: with no open transaction this returns
                // ErrorCloseTransaction without touching the database.
                eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    // On success the field is cleared, so the next insert, update or delete needs
                    // a fresh BeginTransaction.
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            catch (SQLiteException ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクションロールバック失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                eRet = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。トランザクションロールバック失敗。{0}", ex.Message), true);
                eRet = TypeSqliteErrorCode.ErrorException;
            }

            return eRet;
        }

        /// <summary>
        /// データーベース コマンド実行（戻り値無し）
        /// </summary>
        /// <param name="command">登録SQL</param>
        public TypeSqliteErrorCode ExecuteNonQuery(SQLiteCommand command)
        {
            // Runs a command that returns no rows. The affected-row count is discarded, so an
            // UPDATE or DELETE whose WHERE matches nothing still returns Success.
            try
            {
                command.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                // On failure the SQL text and bound parameters are logged first, then the error
                // message, both through the WriteLog overloads at the end of the class.
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド失敗。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// データーベース コマンド実行（戻り値あり、挿入された行のID）
        /// </summary>
        /// <param name="command">登録SQL</param>
        public TypeSqliteErrorCode ExecuteNonQueryInsert(SQLiteCommand command)
        {
            // Runs the insert, then reuses the same command to read SELECT LAST_INSERT_ROWID().
            // The id is only checked against the -1 sentinel and is not handed back, so callers
            // receive just a status code.
            try
            {
                long id = -1;

                // The insert must run before CommandText is replaced, because the rowid query
                // reports the last row inserted on this connection.
                command.ExecuteNonQuery();

                //挿入された行のID取得
                command.CommandText = SQL_LAST_INSERT_ID;
                // ExecuteReader logs and rethrows on failure. The rethrown exception reaches the
                // catches below and is logged a second time, now with the rowid query as the
                // command text.
                using (SQLiteDataReader reader = ExecuteReader(command))
                {
                    // The loop keeps the value of the last row read. The rowid query yields a
                    // single row, so this is its first and only value.
                    while (reader.Read())
                    {
                        //先頭の１行のみ
                        id = reader.GetInt64(0);
                    }

                    // -1 survives only when the reader returned no row. The insert itself has then
                    // already run, and its row stays in the transaction unless the caller rolls
                    // back.
                    if (-1 == id)
                    {
                        return TypeSqliteErrorCode.ErrorLastId;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // Because CommandText is swapped above, the logged text is the INSERT if the
                // insert failed, and the rowid query if the failure came during the read.
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド追加失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド追加失敗。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// データーベース コマンド実行（prepare）
        /// </summary>
        /// <param name="command">登録SQL</param>
        public TypeSqliteErrorCode ExecutePrepare(SQLiteCommand command)
        {
            // Every select method calls this before ExecuteReader and opens a reader only when it
            // returns Success. A failure here comes back as a code and no reader is created.
            try
            {
                command.Prepare();
            }
            catch (SQLiteException ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// データーベース コマンド実行（リーダー）
        /// </summary>
        /// <param name="command">登録SQL</param>
        public SQLiteDataReader ExecuteReader(SQLiteCommand command)
        {
            // Unlike the other helpers, this returns the reader itself and so cannot return a
            // status code. Failures are logged and rethrown to the caller's catch, and the caller
            // owns the reader and disposes it with using.
            try
            {
                return command.ExecuteReader();
            }
            catch (SQLiteException ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                // throw; keeps the original exception type and stack, so a caller's catch can
                // still tell a SQLiteException from other exceptions.
                throw;
            }
            catch (Exception ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}", ex.Message), true);
                throw;
            }
        }

        /// <summary>
        /// データーベース コマンド実行（スカラー）
        /// </summary>
        /// <param name="command">登録SQL</param>
        /// <param name="data">取得データ</param>
        public TypeSqliteErrorCode ExecuteScalar(SQLiteCommand command, out string data)
        {
            // data is set to null before the try and overwritten only on success, so it is null on
            // every failure path.
            data = null;

            try
            {
                // Returns the first column of the first row as text. A NULL value arrives as
                // DBNull and becomes an empty string. No row at all gives null, whose ToString
                // throws NullReferenceException and ends as ErrorException.
                data = command.ExecuteScalar().ToString();
            }
            catch (SQLiteException ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド関数失敗。{0}：{1}", ex.Message, ex.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception ex)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド関数失敗。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// データーベース コマンド実行
        /// </summary>
        /// <param name="cmd">登録SQL</param>
        public TypeSqliteErrorCode ExecuteCommand(string cmd)
        {
            // Runs any SQL text without CheckStatus and without requiring a transaction. If no
            // connection was ever opened, CreateCommand is called on null and the
            // NullReferenceException becomes ErrorException below.
            TypeSqliteErrorCode eRet = TypeSqliteErrorCode.Success;

            try
            {
                using (SQLiteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = cmd;
                    // ExecuteNonQuery's status passes through unchanged, so a SQL error yields
                    // ErrorSqlException rather than the outer catch's ErrorException.
                    eRet = ExecuteNonQuery(command);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。コマンド実行。{0}", ex.Message), true);
                eRet = TypeSqliteErrorCode.ErrorException;
            }

            return eRet;
        }

        //--------------------
        // SELECT
        //--------------------
        /// <summary>
        /// テーブル取得（JSON形式）
        /// </summary>
        /// <param name="data">取得データ</param>
        /// <param name="table">テーブル名</param>
        /// <param name="column">項目名</param>
        /// <param name="where">where句</param>
        public TypeSqliteErrorCode SelectTableJsonList(ref StringBuilder data, string table, string column, string where)
        {
            // Serialises the selected rows into data as JSON objects separated by commas. The
            // enclosing square brackets are not written here.
            StringBuilder sql;
            int count;

            try
            {
                // A read, so only an open connection is needed; no transaction is checked.
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // SQL作成
                        sql = new StringBuilder();
                        sql.Clear();
                        // column and table go into SQL_SELECT_TABLE as raw text, and where is
                        // appended after a space, so where must carry its own keyword. Example:
                        // t_User, "*", "WHERE ID = 1" gives "SELECT * FROM t_User WHERE ID = 1".
                        sql.Append(string.Format(SQL_SELECT_TABLE, column, table));
                        if ((null != where) && (0 < where.Length))
                        {
                            sql.Append(" ");
                            sql.Append(where);
                        }
                        command.CommandText = sql.ToString();

                        // If Prepare fails, the method returns that code without opening a reader,
                        // and data keeps whatever the caller passed in.
                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            //タイムアウトチェック。上限値を超えた場合はエラーを返し部分的にデータが送信されるのを防止する。
                            System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();

                            // The stopwatch was started before ExecuteReader, so the time taken to
                            // execute the query counts toward the limit as well as the time spent
                            // reading rows.
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                // data is cleared only once the reader is open, so failures before
                                // this point leave the caller's content untouched.
                                data.Clear();
                                count = 0;
                                while (reader.Read())
                                {
                                    //タイムアウトチェック
                                    timer.Stop();
                                    // Checked before each row is written. Past 30000 ms the loop
                                    // stops with ErrorTimeout and data keeps the objects already
                                    // appended, so callers must check the code before using data.
                                    if (SELECT_JSON_TIMEOUT < timer.ElapsedMilliseconds)
                                    {
                                        eRet = TypeSqliteErrorCode.ErrorTimeout;
                                        break;
                                    }
                                    timer.Start(); //Stop,Start を繰り返さないと極端に遅くなる

                                    // Post-increment puts a comma before every object except the
                                    // first: three rows give "{..},{..},{..}".
                                    if (count++ > 0)
                                    {
                                        data.Append(",");
                                    }

                                    data.Append("{");
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        data.Append("\"");
                                        // Column names are written exactly as the reader reports
                                        // them, with no escaping.
                                        data.Append(reader.GetName(i));
                                        data.Append("\":");

                                        // The branch follows the declared column type name the
                                        // reader reports, not the type of each stored value. Any
                                        // name other than INTEGER, REAL or BLOB falls to the TEXT
                                        // branch and is quoted.
                                        switch (reader.GetDataTypeName(i))
                                        {
                                            case "INTEGER":
                                            case "REAL":
                                                if (!reader.IsDBNull(i))
                                                {
                                                    // Numbers are written unquoted using the value's own
                                                    // string form, for example 42 or 1.5. NULL becomes
                                                    // the JSON literal null.
                                                    data.Append(reader.GetValue(i));
                                                }
                                                else
                                                {
                                                    data.Append("null");
                                                }
                                                break;

                                            case "BLOB":
                                                if (!reader.IsDBNull(i))
                                                {
                                                    // BLOB bytes are decoded as UTF-8 and inserted
                                                    // without quotes or escaping, so the stored bytes
                                                    // become raw JSON text in the output.
                                                    data.Append(Encoding.UTF8.GetString((byte[])reader.GetValue(i)));
                                                }
                                                else
                                                {
                                                    data.Append("null");
                                                }
                                                break;

                                            case "TEXT":
                                            default:
                                                // Values in this branch are always wrapped in
                                                // quotes. A NULL text value therefore yields ""
                                                // rather than null, unlike the numeric and BLOB
                                                // branches.
                                                data.Append("\"");
                                                if (!reader.IsDBNull(i))
                                                {
                                                    data.Append(Regex.Replace(reader.GetValue(i).ToString().Replace("\\", "\\\\").Replace("\n", "\\n").Replace("'", "'").Replace("\"", "\\\"").Replace("\t", "　"), "[\\u0000-\\u001f]", m => "\\u" + ((int)m.Value[0]).ToString("x4")));
                                                }
                                                data.Append("\"");
                                                break;
                                        }

                                        // Puts a comma between fields but not after the last:
                                        // FieldCount 3 gives "a":1,"b":2,"c":3.
                                        if (i < reader.FieldCount - 1)
                                        {
                                            data.Append(",");
                                        }
                                    }
                                    data.Append("}");
                                }
                            }
                        }
                    }
                }

                // eRet holds the CheckStatus, ExecutePrepare or ErrorTimeout result; reading
                // through to the last row leaves Success.
                return eRet;
            }
            catch (Exception ex)
            {
                // Reader errors rethrown by ExecuteReader end up here as ErrorException, SQLite
                // errors included.
                WriteLog(string.Format("データベースエラー。テーブル検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndexCount(InfoIndex.TypeRecord record, ref long count)
        {
            // Counts t_Index rows with the given Record value through a scalar query. If
            // CheckStatus fails, count is left unchanged; otherwise it is either parsed from the
            // result or set to 0.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // The enum is formatted as its integer; a record value of 2 gives "SELECT
                        // COUNT(ID) FROM t_Index WHERE Record = 2;".
                        command.CommandText = string.Format(SQL_SELECT_INDEX_COUNT, (int)record);

                        eRet = ExecuteScalar(command, out string data);
                        if ((TypeSqliteErrorCode.Success == eRet) && (null != data) && (0 < data.Length))
                        {
                            // TryParse's return value is ignored. Text that is not a number still
                            // leaves count at 0, because TryParse writes 0 on failure.
                            long.TryParse(data, out count);
                        }
                        else 
                        {
                            // Reached when ExecuteScalar failed or returned empty text; count is
                            // reset to 0 while eRet carries any error.
                            count = 0;
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(インデックス件数)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// COUNT always yields exactly one row, so when nothing matches the scalar is "0" and count
        /// becomes 0 through TryParse.
        /// </summary>
        private static string SQL_SELECT_INDEX_COUNT = "SELECT COUNT(ID) FROM t_Index WHERE Record = {0};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndexFileSize(InfoIndex.TypeRecord record, ref long fileSize)
        {
            // Sums FileSize over t_Index rows with the given Record value, following the same
            // parse-or-zero pattern as SelectIndexCount.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_FILE_SIZE, (int)record);

                        eRet = ExecuteScalar(command, out string data);
                        if ((TypeSqliteErrorCode.Success == eRet) && (null != data) && (0 < data.Length))
                        {
                            // SUM over no matching rows is NULL, which ExecuteScalar returns as an
                            // empty string. fileSize then becomes 0 through the else branch.
                            long.TryParse(data, out fileSize);
                        }
                        else 
                        {
                            fileSize = 0;
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(ファイルサイズ)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// Unlike COUNT, SUM yields NULL rather than 0 when no row matches, which the empty-string
        /// check above handles.
        /// </summary>
        private static string SQL_SELECT_INDEX_FILE_SIZE = "SELECT SUM(FileSize) FROM t_Index WHERE Record = {0};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref InfoIndex index)
        {
            // Looks up one t_Index row by index.Id and copies its columns into that object. When
            // no row has the ID, the object is left as it was and Success is still returned, so
            // the code alone does not reveal a miss.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // index.Id is formatted into the SQL as a number rather than bound as a
                        // parameter.
                        command.CommandText = string.Format(SQL_SELECT_INDEX, index.Id);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                // Only the first row is read; any further rows would be ignored.
                                if (reader.Read())
                                {
                                    // Ordinals 0–35 follow SQL_SELECT_INDEX column for column, so
                                    // adding or moving a column there means renumbering every read
                                    // below. GetInt64 and GetString throw on NULL, which stops the
                                    // copy partway, leaves index partly updated and returns
                                    // ErrorException.
                                    index.RecStartDateTime = reader.GetInt64(0);
                                    index.RecStartMillisec = reader.GetInt64(1);
                                    index.RecEndDateTime = reader.GetInt64(2);
                                    index.RecEndMillisec = reader.GetInt64(3);
                                    index.RecTime = reader.GetInt64(4);

                                    index.DeviceId = reader.GetString(5);
                                    index.DeviceName = reader.GetString(6);
                                    index.CustomerId = reader.GetString(7);
                                    index.CustomerName = reader.GetString(8);
                                    index.OperatorId = reader.GetString(9);
                                    index.OperatorName = reader.GetString(10);
                                    index.LoginName = reader.GetString(11);
                                    index.FullName = reader.GetString(12);
                                    // Stored integers are cast straight to the enums without range
                                    // checks, so an unknown number becomes an undefined enum value
                                    // instead of an error.
                                    index.PlayFlag = (InfoIndex.TypePlayFlag)reader.GetInt64(13);
                                    index.CallReason = (InfoIndex.TypeCallReason)reader.GetInt64(14);
                                    index.RecordingMethod = (InfoIndex.TypeRecordingMethod)reader.GetInt64(15);
                                    index.FileSplit = (InfoIndex.TypeFileSplit)reader.GetInt64(16);
                                    index.Record = (InfoIndex.TypeRecord)reader.GetInt64(17);
                                    index.Server = (InfoIndex.TypeServer)reader.GetInt64(18);
                                    index.Memo = reader.GetString(19);

                                    // Doubled backslashes in the stored path are collapsed:
                                    // C:\\a\\b.wav reads back as C:\a\b.wav.
                                    index.FileName = reader.GetString(20).Replace(@"\\", @"\");
                                    index.FileSize = reader.GetInt64(21);

                                    index.TranscribeResult = (InfoIndex.TypeTranscribeResult)reader.GetInt64(22);
                                    // Lattice is the one column here checked for NULL. It is
                                    // decoded from UTF-8 bytes when present and set to null
                                    // otherwise; UpdateIndex(string id) writes exactly such a
                                    // NULL.
                                    if (!reader.IsDBNull(23))
                                    {
                                        index.Lattice = Encoding.UTF8.GetString((byte[])reader.GetValue(23));
                                    }
                                    else
                                    {
                                        index.Lattice = null;
                                    }
                                    index.Keywords1 = reader.GetString(24);
                                    index.Keywords2 = reader.GetString(25);
                                    // Analysis values go through text and float.Parse, so a value
                                    // stored as INTEGER or REAL converts alike: 3 becomes 3.0f and
                                    // 0.75 becomes 0.75f.
                                    index.Analysis.WordConfidence = float.Parse(reader.GetValue(26).ToString());
                                    index.Analysis.OperatorPercentage = float.Parse(reader.GetValue(27).ToString());
                                    index.Analysis.SpeakingSpeed = float.Parse(reader.GetValue(28).ToString());
                                    index.Analysis.CoveringCount = float.Parse(reader.GetValue(29).ToString());
                                    index.Analysis.AizuchiCount = float.Parse(reader.GetValue(30).ToString());
                                    // The two count columns are read as 64-bit integers directly,
                                    // unlike the float values above.
                                    index.Analysis.NGWordsCount = reader.GetInt64(31);
                                    index.Analysis.RequiredWordsCount = reader.GetInt64(32);

                                    index.Address = reader.GetString(33);
                                    index.PartyAddress = reader.GetString(34);
                                    index.CallingCalled = (InfoIndex.TypeCallingCalled)reader.GetInt64(35);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// This column order defines ordinals 0–35 for SelectIndex(ref InfoIndex); {0} is the ID.
        /// </summary>
        private static string SQL_SELECT_INDEX = "SELECT RecStartDateTime, RecStartMillisec, RecEndDateTime, RecEndMillisec, RecTime "
                                                      + ", DeviceId, DeviceName, CustomerId, CustomerName, OperatorId "
                                                      + ", OperatorName, LoginName, FullName, PlayFlag, CallReason "
                                                      + ", RecordingMethod, FileSplit, Record, Server, Memo "
                                                      + ", FileName, FileSize, TranscribeResult, Lattice, Keywords1 "
                                                      + ", Keywords2, WordConfidence, OperatorPercentage, SpeakingSpeed, CoveringCount "
                                                      + ", AizuchiCount, NGWordsCount, RequiredWordsCount, Address, PartyAddress, CallingCalled "
                                                + "FROM t_Index "
                                                + "WHERE ID = {0};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref long id, InfoIndex index)
        {
            // Finds the ID of the row whose RecStartDateTime, RecStartMillisec and RecTime equal
            // those in index. id is written only when a row is found, so a caller must preset it,
            // for example to -1, to detect a miss.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // All three key values are formatted into the SQL as numbers.
                        command.CommandText = string.Format(SQL_SELECT_INDEX_ID, index.RecStartDateTime, index.RecStartMillisec, index.RecTime);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                // If several rows share the same three values, only the first one
                                // returned is used.
                                if (reader.Read())
                                {
                                    id = reader.GetInt64(0);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The same three-column key that SQL_UPDATE_TR_INDEX_TIME uses when an InfoIndex has no
        /// valid Id.
        /// </summary>
        private static string SQL_SELECT_INDEX_ID = "SELECT ID FROM t_Index "
                                                + "WHERE RecStartDateTime = {0} AND RecStartMillisec = {1} AND RecTime = {2};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref List<InfoIndex> listIndex, long start, long end)
        {
            // Appends to listIndex, without clearing it, every row whose RecStartDateTime lies
            // within start..end inclusive. Rows at exactly 100 and exactly 200 are both included
            // for start 100 and end 200.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_RANGE, start, end);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                InfoIndex info;
                                while (reader.Read())
                                {
                                    // A fresh InfoIndex per row. Ordinals are one higher than in
                                    // SelectIndex(ref InfoIndex) because ID comes first. Lattice
                                    // and the keyword columns are not selected, so those members
                                    // keep whatever InfoIndex's constructor gives them.
                                    info = new InfoIndex();
                                    info.Id = reader.GetInt64(0);
                                    info.RecStartDateTime = reader.GetInt64(1);
                                    info.RecStartMillisec = reader.GetInt64(2);
                                    info.RecEndDateTime = reader.GetInt64(3);
                                    info.RecEndMillisec = reader.GetInt64(4);
                                    info.RecTime = reader.GetInt64(5);

                                    info.DeviceId = reader.GetString(6);
                                    info.DeviceName = reader.GetString(7);
                                    info.CustomerId = reader.GetString(8);
                                    info.CustomerName = reader.GetString(9);
                                    info.OperatorId = reader.GetString(10);
                                    info.OperatorName = reader.GetString(11);
                                    info.LoginName = reader.GetString(12);
                                    info.FullName = reader.GetString(13);
                                    info.PlayFlag = (InfoIndex.TypePlayFlag)reader.GetInt64(14);
                                    info.CallReason = (InfoIndex.TypeCallReason)reader.GetInt64(15);
                                    info.RecordingMethod = (InfoIndex.TypeRecordingMethod)reader.GetInt64(16);
                                    info.FileSplit = (InfoIndex.TypeFileSplit)reader.GetInt64(17);
                                    info.Record = (InfoIndex.TypeRecord)reader.GetInt64(18);
                                    info.Server = (InfoIndex.TypeServer)reader.GetInt64(19);
                                    info.Memo = reader.GetString(20);

                                    // The same backslash collapsing as the single-row read,
                                    // applied to each row's path.
                                    info.FileName = reader.GetString(21).Replace(@"\\", @"\");
                                    info.FileSize = reader.GetInt64(22);

                                    // TranscribeResult is at 23 and the analysis values follow at
                                    // 24 directly, because SQL_SELECT_INDEX_RANGE leaves out
                                    // Lattice and both keyword columns.
                                    info.TranscribeResult = (InfoIndex.TypeTranscribeResult)reader.GetInt64(23);
                                    info.Analysis.WordConfidence = float.Parse(reader.GetValue(24).ToString());
                                    info.Analysis.OperatorPercentage = float.Parse(reader.GetValue(25).ToString());
                                    info.Analysis.SpeakingSpeed = float.Parse(reader.GetValue(26).ToString());
                                    info.Analysis.CoveringCount = float.Parse(reader.GetValue(27).ToString());
                                    info.Analysis.AizuchiCount = float.Parse(reader.GetValue(28).ToString());
                                    info.Analysis.NGWordsCount = reader.GetInt64(29);
                                    info.Analysis.RequiredWordsCount = reader.GetInt64(30);

                                    info.Address = reader.GetString(31);
                                    info.PartyAddress = reader.GetString(32);
                                    info.CallingCalled = (InfoIndex.TypeCallingCalled)reader.GetInt64(33);
                                    listIndex.Add(info);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(日時)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The SQL_SELECT_INDEX columns minus Lattice, Keywords1 and Keywords2, with ID first: 34
        /// columns, ordinals 0–33. There is no ORDER BY, so the list follows whatever order SQLite
        /// returns.
        /// </summary>
        private static string SQL_SELECT_INDEX_RANGE = "SELECT ID, RecStartDateTime, RecStartMillisec, RecEndDateTime, RecEndMillisec, RecTime "
                                                     + ", DeviceId, DeviceName, CustomerId, CustomerName, OperatorId "
                                                     + ", OperatorName, LoginName, FullName, PlayFlag, CallReason "
                                                     + ", RecordingMethod, FileSplit, Record, Server, Memo "
                                                     + ", FileName, FileSize, TranscribeResult "
                                                     + ", WordConfidence, OperatorPercentage, SpeakingSpeed, CoveringCount "
                                                     + ", AizuchiCount, NGWordsCount, RequiredWordsCount, Address, PartyAddress, CallingCalled "
                                                + "FROM t_Index "
                                                + "WHERE RecStartDateTime >= {0} AND RecStartDateTime <= {1} ;";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref List<long> list, long limit)
        {
            // Appends up to limit IDs of rows whose Record is at least 1, oldest start time first,
            // with milliseconds breaking ties. The 1 is the first format argument below.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // limit 3 gives "... WHERE Record >= 1 ORDER BY RecStartDateTime,
                        // RecStartMillisec LIMIT 3;". In SQLite a negative LIMIT means no upper
                        // bound.
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_COUNT_ID, 1, limit);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    // IDs are appended to the caller's list without clearing it
                                    // first.
                                    list.Add(reader.GetInt64(0));
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(超過件数)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_INDEX_DELETE_COUNT_ID = "SELECT ID "
                                                + "FROM t_Index "
                                                + "WHERE Record >= {0} "
                                                + "ORDER BY RecStartDateTime, RecStartMillisec LIMIT {1};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref Dictionary<long, string> list, int max)
        {
            // Adds ID→FileName pairs for the max rows with the earliest RecStartDateTime, whatever
            // their Record. Dictionary.Add throws on a key already present, for example one left
            // from an earlier call; that ends as ErrorException with the pairs read so far kept.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_LIST, max);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    // Paths get the same doubled-backslash collapsing as the
                                    // InfoIndex readers.
                                    list.Add(reader.GetInt64(0), reader.GetString(1).Replace(@"\\", @"\"));
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(容量)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// Unlike SQL_SELECT_INDEX_DELETE_COUNT_ID, there is no Record filter and no milliseconds
        /// tie-break.
        /// </summary>
        private static string SQL_SELECT_INDEX_DELETE_LIST = "SELECT ID, FileName "
                                                           + "FROM t_Index "
                                                           + "ORDER BY RecStartDateTime LIMIT {0};";

        /// <summary>
        /// インデックスDBの検索
        /// </summary>
        public TypeSqliteErrorCode SelectIndex(ref Dictionary<long, string> list, InfoIndex.TypeRecord record)
        {
            // Collects ID→FileName pairs for one Record value in ID order, with the same
            // duplicate-key behaviour as the overload above.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // The enum is formatted as its integer value inside WHERE Record = {0}.
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_RECORD, (long)record);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    list.Add(reader.GetInt64(0), reader.GetString(1).Replace(@"\\", @"\"));
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(削除対象)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_INDEX_DELETE_RECORD = "SELECT ID, FileName "
                                                + "FROM t_Index "
                                                + "WHERE Record = {0} "
                                                + "ORDER BY ID;";

        /// <summary>
        /// インデックスDBの追加
        /// </summary>
        public TypeSqliteErrorCode InsertIndex(InfoIndex index)
        {
            // tmp converts each enum to long before it is bound, so the value is stored as an
            // integer.
            long tmp;

            try
            {
                // A write, so an open transaction is required. Without BeginTransaction nothing is
                // inserted and ErrorCloseTransaction is returned.
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // Values are bound by name, so the order of these Add calls need not
                        // follow the column list; only the names must match the placeholders in
                        // SQL_INSERT_INDEX.
                        command.Parameters.Add(new SQLiteParameter("@recStartDateTime", index.RecStartDateTime));
                        command.Parameters.Add(new SQLiteParameter("@recStartMillisec", index.RecStartMillisec));
                        command.Parameters.Add(new SQLiteParameter("@recEndDateTime", index.RecEndDateTime));
                        command.Parameters.Add(new SQLiteParameter("@recEndMillisec", index.RecEndMillisec));
                        command.Parameters.Add(new SQLiteParameter("@recTime", index.RecTime));

                        command.Parameters.Add(new SQLiteParameter("@deviceId", index.DeviceId));
                        command.Parameters.Add(new SQLiteParameter("@deviceName", index.DeviceName));
                        command.Parameters.Add(new SQLiteParameter("@customerId", index.CustomerId));
                        command.Parameters.Add(new SQLiteParameter("@customerName", index.CustomerName));
                        command.Parameters.Add(new SQLiteParameter("@operatorId", index.OperatorId));
                        command.Parameters.Add(new SQLiteParameter("@operatorName", index.OperatorName));
                        command.Parameters.Add(new SQLiteParameter("@loginName", index.LoginName));
                        command.Parameters.Add(new SQLiteParameter("@fullName", index.FullName));
                        // Enums stored as integers are read back by the selects above through
                        // (Type)reader.GetInt64.
                        tmp = (long)index.PlayFlag;
                        command.Parameters.Add(new SQLiteParameter("@playFlag", tmp));
                        tmp = (long)index.CallReason;
                        command.Parameters.Add(new SQLiteParameter("@callReason", tmp));
                        tmp = (long)index.RecordingMethod;
                        command.Parameters.Add(new SQLiteParameter("@recordingMethod", tmp));
                        tmp = (long)index.FileSplit;
                        command.Parameters.Add(new SQLiteParameter("@fileSplit", tmp));
                        tmp = (long)index.Record;
                        command.Parameters.Add(new SQLiteParameter("@record", tmp));
                        tmp = (long)index.Server;
                        command.Parameters.Add(new SQLiteParameter("@server", tmp));
                        command.Parameters.Add(new SQLiteParameter("@memo", index.Memo));

                        // FileName is bound as given. The readers collapse doubled backslashes, so
                        // a path stored with single backslashes reads back unchanged.
                        command.Parameters.Add(new SQLiteParameter("@fileName", index.FileName));
                        command.Parameters.Add(new SQLiteParameter("@fileSize", index.FileSize));

                        tmp = (long)index.TranscribeResult;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", tmp));
                        command.Parameters.Add(new SQLiteParameter("@lattice", index.Lattice));
                        command.Parameters.Add(new SQLiteParameter("@keywords1", index.Keywords1));
                        command.Parameters.Add(new SQLiteParameter("@keywords2", index.Keywords2));
                        command.Parameters.Add(new SQLiteParameter("@wordConfidence", index.Analysis.WordConfidence));
                        command.Parameters.Add(new SQLiteParameter("@operatorPercentage", index.Analysis.OperatorPercentage));
                        command.Parameters.Add(new SQLiteParameter("@speakingSpeed", index.Analysis.SpeakingSpeed));
                        command.Parameters.Add(new SQLiteParameter("@coveringCount", index.Analysis.CoveringCount));
                        command.Parameters.Add(new SQLiteParameter("@aizuchiCount", index.Analysis.AizuchiCount));
                        command.Parameters.Add(new SQLiteParameter("@ngWordsCount", index.Analysis.NGWordsCount));
                        command.Parameters.Add(new SQLiteParameter("@requiredWordsCount", index.Analysis.RequiredWordsCount));

                        command.Parameters.Add(new SQLiteParameter("@address", index.Address));
                        command.Parameters.Add(new SQLiteParameter("@partyAddress", index.PartyAddress));
                        tmp = (long)index.CallingCalled;
                        command.Parameters.Add(new SQLiteParameter("@callingCalled", tmp));

                        // Parameters are bound at execution, so adding them before CommandText is
                        // set works.
                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_INDEX;

                        // The insert is followed by the rowid check, but the new ID is not
                        // returned. A caller that needs it can look it up with SelectIndex(ref
                        // long id, InfoIndex) using the same start time and RecTime.
                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// Lists the same 36 columns as SQL_SELECT_INDEX in the same order. ID is not supplied, and
        /// the new row's id is checked afterwards through LAST_INSERT_ROWID.
        /// </summary>
        private static string SQL_INSERT_INDEX = "INSERT INTO t_Index ( "
                                                  + "RecStartDateTime"
                                                  + ", RecStartMillisec"
                                                  + ", RecEndDateTime"
                                                  + ", RecEndMillisec"
                                                  + ", RecTime"

                                                  + ", DeviceId"
                                                  + ", DeviceName"
                                                  + ", CustomerId"
                                                  + ", CustomerName"
                                                  + ", OperatorId"
                                                  + ", OperatorName"
                                                  + ", LoginName"
                                                  + ", FullName"
                                                  + ", PlayFlag"
                                                  + ", CallReason"
                                                  + ", RecordingMethod"
                                                  + ", FileSplit"
                                                  + ", Record"
                                                  + ", Server"
                                                  + ", Memo"

                                                  + ", FileName"
                                                  + ", FileSize"

                                                  + ", TranscribeResult"
                                                  + ", Lattice"
                                                  + ", Keywords1"
                                                  + ", Keywords2"
                                                  + ", WordConfidence"
                                                  + ", OperatorPercentage"
                                                  + ", SpeakingSpeed"
                                                  + ", CoveringCount"
                                                  + ", AizuchiCount"
                                                  + ", NGWordsCount"
                                                  + ", RequiredWordsCount"

                                                  + ", Address"
                                                  + ", PartyAddress"
                                                  + ", CallingCalled"
                                                  + ") VALUES( "
                                                  + "@recStartDateTime"
                                                  + ", @recStartMillisec"
                                                  + ", @recEndDateTime"
                                                  + ", @recEndMillisec"
                                                  + ", @recTime"

                                                  + ", @deviceId"
                                                  + ", @deviceName"
                                                  + ", @customerId"
                                                  + ", @customerName"
                                                  + ", @operatorId"
                                                  + ", @operatorName"
                                                  + ", @loginName"
                                                  + ", @fullName"
                                                  + ", @playFlag"
                                                  + ", @callReason"
                                                  + ", @recordingMethod"
                                                  + ", @fileSplit"
                                                  + ", @record"
                                                  + ", @server"
                                                  + ", @memo"

                                                  + ", @fileName"
                                                  + ", @fileSize"

                                                  + ", @transcribeResult"
                                                  + ", @lattice"
                                                  + ", @keywords1"
                                                  + ", @keywords2"
                                                  + ", @wordConfidence"
                                                  + ", @operatorPercentage"
                                                  + ", @speakingSpeed"
                                                  + ", @coveringCount"
                                                  + ", @aizuchiCount"
                                                  + ", @ngWordsCount"
                                                  + ", @requiredWordsCount"

                                                  + ", @address"
                                                  + ", @partyAddress"
                                                  + ", @callingCalled"
                                                  + ");";

        /// <summary>
        /// インデックスDBの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateIndex(string id, string column, object value)
        {
            // Sets one column to value for every ID in id. id goes into IN(...) as text, so
            // "3,5,8" updates three rows. column is also inserted as raw text, and only value is
            // bound.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX, column, id);
                        command.Parameters.Add(new SQLiteParameter("@value", value));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// {0} is the column name and {1} the comma-separated ID list.
        /// </summary>
        private static string SQL_UPDATE_INDEX = "UPDATE t_Index SET "
                                                    + " {0} = @value "
                                                    + "WHERE ID IN({1});";

        /// <summary>
        /// インデックスDBの更新(音声認識要求)
        /// </summary>
        public TypeSqliteErrorCode UpdateIndex(string id)
        {
            // For every ID in the comma-separated list, sets TranscribeResult to
            // InfoIndex.TypeTranscribeResult.Transcribe, sets Lattice to NULL and sets both
            // keyword columns to empty strings.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX_TRANSCRIBE, id);
                        // The enum is converted to long before binding, as with every other enum
                        // written by this class.
                        long tmp = (long)InfoIndex.TypeTranscribeResult.Transcribe;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", tmp));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識要求)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The NULL Lattice written here is read back by SelectIndex(ref InfoIndex) as a null
        /// Lattice rather than an error, and the empty keyword strings read back as "".
        /// </summary>
        private static string SQL_UPDATE_INDEX_TRANSCRIBE = "UPDATE t_Index SET "
                                                          + " TranscribeResult = @transcribeResult"
                                                          + ", Lattice = null"
                                                          + ", Keywords1 = ''"
                                                          + ", Keywords2 = ''"
                                                          + " WHERE ID IN({0});";

        /// <summary>
        /// インデックスDBの更新(音声認識テキスト)
        /// </summary>
        public TypeSqliteErrorCode UpdateIndex(long id, object lattice, string keywords1, string keywords2)
        {
            // Replaces Lattice and both keyword columns for one ID and leaves TranscribeResult
            // alone. lattice is typed object and bound as passed.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX_LATTICE, id);
                        command.Parameters.Add(new SQLiteParameter("@lattice", lattice));
                        command.Parameters.Add(new SQLiteParameter("@keywords1", keywords1));
                        command.Parameters.Add(new SQLiteParameter("@keywords2", keywords2));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識テキスト)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The ID is formatted in; the three values are bound.
        /// </summary>
        private static string SQL_UPDATE_INDEX_LATTICE = "UPDATE t_Index SET "
                                                       + " Lattice = @lattice "
                                                       + ", Keywords1 = @keywords1"
                                                       + ", Keywords2 = @keywords2"
                                                       + " WHERE ID = {0};";

        /// <summary>
        /// インデックスDBの更新(音声認識結果)
        /// </summary>
        public TypeSqliteErrorCode UpdateIndex(InfoIndex index)
        {
            // Writes the transcription status, lattice, keywords and seven analysis values. The
            // row is chosen by Id when Id is 0 or more, otherwise by the three-value time key; an
            // InfoIndex with Id -1 updates every row sharing its RecStartDateTime,
            // RecStartMillisec and RecTime.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (0 <= index.Id) 
                        {
                            command.CommandText = string.Format(SQL_UPDATE_TR_INDEX_ID, index.Id);
                        }
                        else 
                        {
                            command.CommandText = string.Format(SQL_UPDATE_TR_INDEX_TIME, index.RecStartDateTime, index.RecStartMillisec, index.RecTime);
                        }
                        // TranscribeResult is bound as long, matching the integer the readers cast
                        // back.
                        long tmp = (long)index.TranscribeResult;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", tmp));
                        command.Parameters.Add(new SQLiteParameter("@lattice", index.Lattice));
                        command.Parameters.Add(new SQLiteParameter("@keywords1", index.Keywords1));
                        command.Parameters.Add(new SQLiteParameter("@keywords2", index.Keywords2));
                        command.Parameters.Add(new SQLiteParameter("@wordConfidence", index.Analysis.WordConfidence));
                        command.Parameters.Add(new SQLiteParameter("@operatorPercentage", index.Analysis.OperatorPercentage));
                        command.Parameters.Add(new SQLiteParameter("@speakingSpeed", index.Analysis.SpeakingSpeed));
                        command.Parameters.Add(new SQLiteParameter("@coveringCount", index.Analysis.CoveringCount));
                        command.Parameters.Add(new SQLiteParameter("@aizuchiCount", index.Analysis.AizuchiCount));
                        command.Parameters.Add(new SQLiteParameter("@ngWordsCount", index.Analysis.NGWordsCount));
                        command.Parameters.Add(new SQLiteParameter("@requiredWordsCount", index.Analysis.RequiredWordsCount));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識結果)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The same SET list as SQL_UPDATE_TR_INDEX_TIME; only the WHERE clause differs.
        /// </summary>
        private static string SQL_UPDATE_TR_INDEX_ID = "UPDATE t_Index SET "
                                                       + " TranscribeResult = @transcribeResult"
                                                       + ", Lattice = @lattice"
                                                       + ", Keywords1 = @keywords1"
                                                       + ", Keywords2 = @keywords2"
                                                       + ", WordConfidence = @wordConfidence"
                                                       + ", OperatorPercentage = @operatorPercentage"
                                                       + ", SpeakingSpeed = @speakingSpeed"
                                                       + ", CoveringCount = @coveringCount"
                                                       + ", AizuchiCount = @aizuchiCount"
                                                       + ", NGWordsCount = @ngWordsCount"
                                                       + ", RequiredWordsCount = @requiredWordsCount "
                                                       + "WHERE ID = {0};";

        /// <summary>
        /// Matches every row with these three values, so rows sharing them are all updated by one
        /// call.
        /// </summary>
        private static string SQL_UPDATE_TR_INDEX_TIME = "UPDATE t_Index SET "
                                                       + " TranscribeResult = @transcribeResult"
                                                       + ", Lattice = @lattice"
                                                       + ", Keywords1 = @keywords1"
                                                       + ", Keywords2 = @keywords2"
                                                       + ", WordConfidence = @wordConfidence"
                                                       + ", OperatorPercentage = @operatorPercentage"
                                                       + ", SpeakingSpeed = @speakingSpeed"
                                                       + ", CoveringCount = @coveringCount"
                                                       + ", AizuchiCount = @aizuchiCount"
                                                       + ", NGWordsCount = @ngWordsCount"
                                                       + ", RequiredWordsCount = @requiredWordsCount "
                                                       + "WHERE RecStartDateTime = {0} AND RecStartMillisec = {1} AND RecTime = {2};";

        /// <summary>
        /// インデックスDBの更新(保存期間)
        /// </summary>
        public TypeSqliteErrorCode UpdateIndex(long time)
        {
            // Sets Record to DeleteObject for every row whose RecStartDateTime is strictly less
            // than time; a row starting exactly at time is left as it is. The row count is
            // discarded, so the caller is not told how many rows were marked.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_SAVE_PERIOD, time);
                        // Rows marked here have a nonzero-or-not Record value depending on the
                        // enum; the value is bound as long like every other enum.
                        long tmp = (long)InfoIndex.TypeRecord.DeleteObject;
                        command.Parameters.Add(new SQLiteParameter("@record", tmp));

                        eRet = ExecuteNonQuery(command);
                    }
                }
                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(保存期間)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_SAVE_PERIOD = "UPDATE t_Index SET "
                                                     + " Record = @record "
                                                     + "WHERE RecStartDateTime < {0};";

        /// <summary>
        /// インデックスDBの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteIndex(long id)
        {
            // A negative id deletes every row of t_Index. Zero or more deletes just that ID, and
            // an ID with no row still returns Success.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (0 > id)
                        {
                            command.CommandText = SQL_DELETE_INDEX;   //全件
                        }
                        else
                        {
                            command.CommandText = string.Format(SQL_DELETE_INDEX_ID, id);    //１件
                        }

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Index削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_INDEX = "DELETE FROM t_Index;";
        /// <summary>
        /// The ID is formatted into the SQL as a number.
        /// </summary>
        private static string SQL_DELETE_INDEX_ID = "DELETE FROM t_Index WHERE ID = {0};";



        /// <summary>
        /// t_TranscriptionManualの検索
        /// </summary>
        public TypeSqliteErrorCode SelectTranscriptionManual(ref List<long> list)
        {
            // Appends the IndexID of every t_TranscriptionManual row, ordered by that table's own
            // ID, without clearing the caller's list.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_TR_MANUAL;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    list.Add(reader.GetInt64(0));
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_TranscriptionManual検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_TR_MANUAL = "SELECT IndexID FROM t_TranscriptionManual ORDER BY ID;";

        /// <summary>
        /// t_TranscriptionManualの追加
        /// </summary>
        public TypeSqliteErrorCode InsertTranscriptionManual(JsonWebAPIUpdateIndex updateIndex)
        {
            // Inserts one queue row per element of updateIndex.Id, each with Priority 0 and its
            // own command, all inside the caller's transaction.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    // Only the last element's status is returned, so an earlier failure is hidden
                    // by a later success. Rows inserted before a failure stay until the caller
                    // commits or rolls back. An empty Id array inserts nothing and returns the
                    // CheckStatus result.
                    for (int i = 0; i < updateIndex.Id.Length; i++)
                    {
                        using (SQLiteCommand command = _connection.CreateCommand())
                        {
                            command.Parameters.Add(new SQLiteParameter("@indexId", updateIndex.Id[i]));
                            // int.Parse("0") simply yields 0, so every row gets Priority 0.
                            command.Parameters.Add(new SQLiteParameter("@priority", int.Parse("0")));

                            command.CommandType = CommandType.Text;
                            command.CommandText = SQL_INSERT_TR_MANUAL;

                            eRet = ExecuteNonQueryInsert(command);
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_TranscriptionManual追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_TR_MANUAL = "INSERT INTO t_TranscriptionManual ( "
                                                        + "IndexID"
                                                        + ", Priority"
                                                        + ") VALUES( "
                                                        + "@indexId"
                                                        + ", @priority"
                                                        + ");";

        /// <summary>
        /// t_TranscriptionManualの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteTranscriptionManual(long indexId)
        {
            // Deletes every queue row that points at indexId, so several rows inserted for the
            // same index are removed together.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_DELETE_TR_MANUAL, indexId);

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_TranscriptionManual削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_TR_MANUAL = "DELETE FROM t_TranscriptionManual WHERE IndexID = {0};";

        /// <summary>
        /// t_Notificationの検索
        /// </summary>
        public TypeSqliteErrorCode SelectNotification(ref List<JsonWebAPINotificationData> list, int limit, TypeNotificationShow show)
        {
            // Appends up to limit notifications with the given NotifyShow value, newest ID first,
            // without clearing the caller's list.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // show is formatted as its integer and limit as the LIMIT count; a
                        // negative limit lifts the cap in SQLite.
                        command.CommandText = string.Format(SQL_SELECT_NOTIFICATION, (long)show, limit);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                JsonWebAPINotificationData data;
                                long tmp;

                                while (reader.Read())
                                {
                                    data = new JsonWebAPINotificationData();
                                    data.Id = reader.GetInt64(0);
                                    data.Time = reader.GetInt64(1);
                                    data.Type = reader.GetInt64(2);
                                    tmp = reader.GetInt64(3);
                                    // NotifyCode is read as a 64-bit value and narrowed to uint by
                                    // an explicit cast; values within uint range come through
                                    // unchanged.
                                    data.Code = (uint)tmp;
                                    data.Data = reader.GetString(4);

                                    list.Add(data);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }

        /// <summary>
        /// t_Notificationの検索（取得上限超過データ）
        /// </summary>
        public TypeSqliteErrorCode SelectNotification(ref JsonWebAPINotificationData notification, int limit, TypeNotificationShow show)
        {
            // Returns the row just past the first limit rows of the same newest-first listing.
            // Example: limit 100 asks for 101 rows and copies the 101st. With 100 or fewer
            // matching rows, notification is left unchanged and Success is returned.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // One extra row is requested so that the row at position limit exists
                        // whenever there are more than limit matches.
                        command.CommandText = string.Format(SQL_SELECT_NOTIFICATION, (long)show, limit + 1);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                int count = 0;
                                long tmp;

                                while (reader.Read())
                                {
                                    // count equals the number of rows already skipped, so the copy
                                    // happens on row limit+1 and the loop then stops.
                                    if (limit == count)
                                    {
                                        notification.Id = reader.GetInt64(0);
                                        notification.Time = reader.GetInt64(1);
                                        notification.Type = reader.GetInt64(2);
                                        tmp = reader.GetInt64(3);
                                        notification.Code = (uint)tmp;
                                        notification.Data = reader.GetString(4);
                                        break;
                                    }
                                    ++count;
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification検索(取得上限超過データ)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// Shared by both list overloads: filter on NotifyShow, newest ID first, capped by LIMIT.
        /// </summary>
        private static string SQL_SELECT_NOTIFICATION = "SELECT ID, NotifyTime, NotifyType, NotifyCode, NotifyData "
                                                      + "FROM t_Notification "
                                                      + "WHERE NotifyShow = {0} "
                                                      + "ORDER BY ID DESC LIMIT {1};";

        /// <summary>
        /// t_Notificationの検索（指定ID）
        /// </summary>
        public TypeSqliteErrorCode SelectNotification(ref NotificationInfo notification)
        {
            // Fills notification from the row whose ID equals notification.Id. When no row has
            // that ID, the object is left unchanged and Success is returned.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_NOTIFICATION_ID, notification.Id);

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                long tmp;
                                if (reader.Read())
                                {
                                    notification.Time = reader.GetInt64(0);
                                    // Stored integers are cast back to the notification enums
                                    // without range checks.
                                    notification.Type = (TypeNotificationType)reader.GetInt64(1);
                                    tmp = reader.GetInt64(2);
                                    notification.Code = (TypeNotificationCode)tmp;
                                    notification.Data = reader.GetString(3);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification検索(指定ID)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// NotifyShow is selected at ordinal 4 but never read above, so notification.Show keeps its
        /// previous value.
        /// </summary>
        private static string SQL_SELECT_NOTIFICATION_ID = "SELECT NotifyTime, NotifyType, NotifyCode, NotifyData, NotifyShow "
                                                         + "FROM t_Notification "
                                                         + "WHERE ID = {0};";

        /// <summary>
        /// t_Notificationの追加
        /// </summary>
        public TypeSqliteErrorCode InsertNotification(NotificationInfo notification)
        {
            // tmp converts each enum to long before binding.
            long tmp;

            try
            {
                // A write, so BeginTransaction must have run first.
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@notifyTime", notification.Time));
                        tmp = (long)notification.Type;
                        command.Parameters.Add(new SQLiteParameter("@notifyType", tmp));
                        // Code is stored as a 64-bit integer; the list readers narrow it back to
                        // uint.
                        tmp = (long)notification.Code;
                        command.Parameters.Add(new SQLiteParameter("@notifyCode", tmp));
                        command.Parameters.Add(new SQLiteParameter("@notifyData", notification.Data));
                        tmp = (long)notification.Show;
                        command.Parameters.Add(new SQLiteParameter("@notifyShow", tmp));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_NOTIFICATION;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_NOTIFICATION = "INSERT INTO t_Notification ( "
                                                          + "NotifyTime"
                                                          + ", NotifyType"
                                                          + ", NotifyCode"
                                                          + ", NotifyData"
                                                          + ", NotifyShow"
                                                          + ") VALUES( "
                                                          + "@notifyTime"
                                                          + ", @notifyType"
                                                          + ", @notifyCode"
                                                          + ", @notifyData"
                                                          + ", @notifyShow"
                                                          + ");";

        /// <summary>
        /// t_Notificationの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateNotification(NotificationInfo notification)
        {
            // Changes only NotifyShow for one ID, which is formatted into the SQL.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_NOTIFICATION, notification.Id);
                        command.Parameters.Add(new SQLiteParameter("@notifyShow", (long)notification.Show));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_NOTIFICATION = "UPDATE t_Notification SET "
                                                            + " NotifyShow = @notifyShow"
                                                            + " WHERE ID = {0};";

        /// <summary>
        /// t_Notificationの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteNotification(long id, TypeNotificationShow show)
        {
            // Deletes every notification with an ID at or below id that also has the given
            // NotifyShow value. id 50 removes all IDs up to 50 of that show value and keeps rows
            // with other values.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_DELETE_NOTIFICATION, id, (long)show);

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Notification削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_NOTIFICATION = "DELETE FROM t_Notification WHERE ID <= {0} AND NotifyShow = {1};";


        /// <summary>
        /// t_Userの検索
        /// </summary>
        public TypeSqliteErrorCode SelectUser(ref List<SettingSecurityUser> tables)
        {
            // Appends one SettingSecurityUser per t_User row, in ID order, without clearing the
            // caller's list.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_USER;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                SettingSecurityUser data;

                                while (reader.Read())
                                {
                                    data = new SettingSecurityUser();
                                    data.Id = reader.GetInt64(0);
                                    data.UserId = reader.GetString(1);
                                    data.UserName = reader.GetString(2);
                                    data.Password = new SettingPassword();
                                    // PlaneText is set to 0 and Value receives the UserPassword
                                    // column exactly as stored.
                                    data.Password.PlaneText = 0;
                                    data.Password.Value = reader.GetString(3);
                                    data.Protection = reader.GetInt64(4);
                                    data.UserValidityPeriod = new SettingUserValidityPeriod();
                                    data.UserValidityPeriod.IndefinitePeriod = reader.GetInt64(5);
                                    data.UserValidityPeriod.StartDate = reader.GetInt64(6);
                                    data.UserValidityPeriod.EndDate = reader.GetInt64(7);
                                    data.PasswordExpirationDate = new SettingPasswordExpirationDate();
                                    data.PasswordExpirationDate.ValidDays = reader.GetInt64(8);
                                    data.PasswordExpirationDate.ExpirationDate = reader.GetInt64(9);
                                    // SaveControl and OperatorRestrictionFunction do not come from
                                    // the row. Ordinals 10 and 11 are selected but skipped, and
                                    // the fixed values 2 and 0 are set, matching what InsertUser
                                    // and UpdateUser write.
                                    data.SaveControl = 2;
                                    data.OperatorRestrictionFunction = 0;
                                    // Reading resumes at ordinal 12 after the two skipped columns,
                                    // so these indexes must follow SQL_SELECT_USER.
                                    data.PasswordChangeNextLogin = reader.GetInt64(12);
                                    data.AllowUserPasswordChange = reader.GetInt64(13);
                                    data.RecPlayOperationAuthority = new SettingRecPlayOperationAuthority();
                                    data.RecPlayOperationAuthority.TextEdit = reader.GetInt64(14);
                                    data.RecPlayOperationAuthority.PlayFlag = reader.GetInt64(15);
                                    data.RecPlayOperationAuthority.Memo = reader.GetInt64(16);
                                    data.RecPlayOperationAuthority.CallReason = reader.GetInt64(17);
                                    data.RecPlayOperationAuthority.CustomerInformation = reader.GetInt64(18);
                                    data.RecPlayOperationAuthority.WavCopy = reader.GetInt64(19);
                                    data.RecPlayOperationAuthority.FileDelete = reader.GetInt64(20);
                                    data.RecPlayOperationAuthority.TextConvert = reader.GetInt64(21);
                                    data.OtherOperationAuthority = new SettingOtherOperationAuthority();
                                    data.OtherOperationAuthority.SystemSettings = reader.GetInt64(22);
                                    data.OtherOperationAuthority.SecuritySettings = reader.GetInt64(23);
                                    data.OtherOperationAuthority.SpeechDictionarySettings = reader.GetInt64(24);
                                    data.OtherOperationAuthority.RegistrationValueLog = reader.GetInt64(25);
                                    data.OtherOperationAuthority.DataSaveTextSave = reader.GetInt64(26);
                                    data.OtherOperationAuthority.Analysis = reader.GetInt64(27);
                                    data.OtherOperationAuthority.AlarmClear = reader.GetInt64(28);
                                    // Summary is the last column, at ordinal 29, even though it
                                    // belongs to RecPlayOperationAuthority.
                                    data.RecPlayOperationAuthority.Summary = reader.GetInt64(29);

                                    tables.Add(data);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// 30 columns, ordinals 0–29, in the order the reads above expect.
        /// </summary>
        private static string SQL_SELECT_USER = "SELECT ID"
                                                    + ", UserId"
                                                    + ", UserName"
                                                    + ", UserPassword"
                                                    + ", Protection"
                                                    + ", UserValidityPeriodIndefinite"
                                                    + ", UserValidityPeriodStart"
                                                    + ", UserValidityPeriodEnd"
                                                    + ", PasswordValidityPeriodDay"
                                                    + ", PasswordValidityPeriodEnd"
                                                    + ", SaveControl"
                                                    + ", OperatorRestrictionFunction"
                                                    + ", PasswordChangeNextLogin"
                                                    + ", AllowUserPasswordChange"
                                                    + ", TextEdit"
                                                    + ", PlayFlag"
                                                    + ", Memo"
                                                    + ", CallReason"
                                                    + ", CustomerInfo"
                                                    + ", WavCopy"
                                                    + ", FileDelete"
                                                    + ", TextConvert"
                                                    + ", SystemSettings"
                                                    + ", SecuritySettings"
                                                    + ", SpeechDictionarySettings"
                                                    + ", RegistrationValueLog"
                                                    + ", DataSaveTextSave"
                                                    + ", Analysis"
                                                    + ", AlarmClear"
                                                    + ", Summary"
                                                + " FROM t_User"
                                                + " ORDER BY ID;";

        /// <summary>
        /// t_Userの検索
        /// </summary>
        public TypeSqliteErrorCode SelectUser(string userId, ref long id, ref long periodDay, ref string nowPassword)
        {
            // Looks up users by UserId through a bound parameter and returns ID, password validity
            // days and stored password through the ref arguments. Each matching row overwrites
            // them in turn, so the last one read wins. With no match all three stay as passed, so
            // a caller must preset them to detect a missing user.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_USER_ID;
                        command.Parameters.Add(new SQLiteParameter("@userId", userId));

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    id = reader.GetInt64(0);
                                    periodDay = reader.GetInt64(1);
                                    nowPassword = reader.GetString(2);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User検索(対象ユーザー有無)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_USER_ID = "SELECT ID, PasswordValidityPeriodDay, UserPassword"
                                                    + " FROM t_User"
                                                    + " WHERE UserId = @userId;";

        /// <summary>
        /// t_Userの追加
        /// </summary>
        public TypeSqliteErrorCode InsertUser(SettingSecurityUser data)
        {
            // Inserts a user with its ID taken from data.Id rather than chosen by the database.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@id", data.Id));
                        command.Parameters.Add(new SQLiteParameter("@userId", data.UserId));
                        command.Parameters.Add(new SQLiteParameter("@userName", data.UserName));
                        command.Parameters.Add(new SQLiteParameter("@userPassword", data.Password.Value));
                        command.Parameters.Add(new SQLiteParameter("@protection", data.Protection));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodIndefinite", data.UserValidityPeriod.IndefinitePeriod));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodStart", data.UserValidityPeriod.StartDate));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodEnd", data.UserValidityPeriod.EndDate));
                        command.Parameters.Add(new SQLiteParameter("@passwordValidityPeriodDay", data.PasswordExpirationDate.ValidDays));
                        command.Parameters.Add(new SQLiteParameter("@passwordValidityPeriodEnd", data.PasswordExpirationDate.ExpirationDate));
                        // These two members are overwritten on the caller's own object before
                        // binding, so data holds 2 and 0 after the call even if the insert fails.
                        data.SaveControl = 2;
                        data.OperatorRestrictionFunction = 0;
                        command.Parameters.Add(new SQLiteParameter("@saveControl", data.SaveControl));
                        command.Parameters.Add(new SQLiteParameter("@operatorRestrictionFunction", data.OperatorRestrictionFunction));
                        command.Parameters.Add(new SQLiteParameter("@passwordChangeNextLogin", data.PasswordChangeNextLogin));
                        command.Parameters.Add(new SQLiteParameter("@allowUserPasswordChange", data.AllowUserPasswordChange));
                        command.Parameters.Add(new SQLiteParameter("@textEdit", data.RecPlayOperationAuthority.TextEdit));
                        command.Parameters.Add(new SQLiteParameter("@playFlag", data.RecPlayOperationAuthority.PlayFlag));
                        command.Parameters.Add(new SQLiteParameter("@memo", data.RecPlayOperationAuthority.Memo));
                        command.Parameters.Add(new SQLiteParameter("@callReason", data.RecPlayOperationAuthority.CallReason));
                        command.Parameters.Add(new SQLiteParameter("@customerInfo", data.RecPlayOperationAuthority.CustomerInformation));
                        command.Parameters.Add(new SQLiteParameter("@wavCopy", data.RecPlayOperationAuthority.WavCopy));
                        command.Parameters.Add(new SQLiteParameter("@fileDelete", data.RecPlayOperationAuthority.FileDelete));
                        command.Parameters.Add(new SQLiteParameter("@textConvert", data.RecPlayOperationAuthority.TextConvert));
                        command.Parameters.Add(new SQLiteParameter("@systemSettings", data.OtherOperationAuthority.SystemSettings));
                        command.Parameters.Add(new SQLiteParameter("@securitySettings", data.OtherOperationAuthority.SecuritySettings));
                        command.Parameters.Add(new SQLiteParameter("@speechDictionarySettings", data.OtherOperationAuthority.SpeechDictionarySettings));
                        command.Parameters.Add(new SQLiteParameter("@registrationValueLog", data.OtherOperationAuthority.RegistrationValueLog));
                        command.Parameters.Add(new SQLiteParameter("@dataSaveTextSave", data.OtherOperationAuthority.DataSaveTextSave));
                        command.Parameters.Add(new SQLiteParameter("@analysis", data.OtherOperationAuthority.Analysis));
                        command.Parameters.Add(new SQLiteParameter("@alarmClear", data.OtherOperationAuthority.AlarmClear));
                        command.Parameters.Add(new SQLiteParameter("@summary", data.RecPlayOperationAuthority.Summary));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_USER;

                        // ExecuteNonQueryInsert still reads LAST_INSERT_ROWID as a check, even
                        // though the ID is supplied here.
                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The same 30 columns as SQL_SELECT_USER, with ID supplied explicitly.
        /// </summary>
        private static string SQL_INSERT_USER = "INSERT INTO t_User ( "
                                               + "ID"
                                               + ", UserId"
                                               + ", UserName"
                                               + ", UserPassword"
                                               + ", Protection"
                                               + ", UserValidityPeriodIndefinite"
                                               + ", UserValidityPeriodStart"
                                               + ", UserValidityPeriodEnd"
                                               + ", PasswordValidityPeriodDay"
                                               + ", PasswordValidityPeriodEnd"
                                               + ", SaveControl"
                                               + ", OperatorRestrictionFunction"
                                               + ", PasswordChangeNextLogin"
                                               + ", AllowUserPasswordChange"
                                               + ", TextEdit"
                                               + ", PlayFlag"
                                               + ", Memo"
                                               + ", CallReason"
                                               + ", CustomerInfo"
                                               + ", WavCopy"
                                               + ", FileDelete"
                                               + ", TextConvert"
                                               + ", SystemSettings"
                                               + ", SecuritySettings"
                                               + ", SpeechDictionarySettings"
                                               + ", RegistrationValueLog"
                                               + ", DataSaveTextSave"
                                               + ", Analysis"
                                               + ", AlarmClear"
                                               + ", Summary"
                                               + ") VALUES( "
                                               + "@id"
                                               + ", @userId"
                                               + ", @userName"
                                               + ", @userPassword"
                                               + ", @protection"
                                               + ", @userValidityPeriodIndefinite"
                                               + ", @userValidityPeriodStart"
                                               + ", @userValidityPeriodEnd"
                                               + ", @passwordValidityPeriodDay"
                                               + ", @passwordValidityPeriodEnd"
                                               + ", @saveControl"
                                               + ", @operatorRestrictionFunction"
                                               + ", @passwordChangeNextLogin"
                                               + ", @allowUserPasswordChange"
                                               + ", @textEdit"
                                               + ", @playFlag"
                                               + ", @memo"
                                               + ", @callReason"
                                               + ", @customerInfo"
                                               + ", @wavCopy"
                                               + ", @fileDelete"
                                               + ", @textConvert"
                                               + ", @systemSettings"
                                               + ", @securitySettings"
                                               + ", @speechDictionarySettings"
                                               + ", @registrationValueLog"
                                               + ", @dataSaveTextSave"
                                               + ", @analysis"
                                               + ", @alarmClear"
                                               + ", @summary"
                                               + ");";

        /// <summary>
        /// t_Userの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateUser(SettingSecurityUser data)
        {
            // Rewrites every column of one t_User row, ID included. The row is found by ID when
            // data.Id is 0 and by UserId otherwise; Id 5 with UserId "u1" updates the row whose
            // UserId is u1 and sets its ID to 5.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (0 == data.Id)
                        {
                            // {0} is the key column and {1} the parameter name, giving WHERE ID =
                            // @Id or WHERE UserId = @userId. Both parameters are bound either way.
                            command.CommandText = string.Format(SQL_UPDATE_USER, "ID", "@Id");
                        }
                        else
                        {
                            command.CommandText = string.Format(SQL_UPDATE_USER, "UserId", "@userId");
                        }
                        command.Parameters.Add(new SQLiteParameter("@Id", data.Id));
                        command.Parameters.Add(new SQLiteParameter("@userId", data.UserId));
                        command.Parameters.Add(new SQLiteParameter("@userName", data.UserName));
                        command.Parameters.Add(new SQLiteParameter("@userPassword", data.Password.Value));
                        command.Parameters.Add(new SQLiteParameter("@protection", data.Protection));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodIndefinite", data.UserValidityPeriod.IndefinitePeriod));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodStart", data.UserValidityPeriod.StartDate));
                        command.Parameters.Add(new SQLiteParameter("@userValidityPeriodEnd", data.UserValidityPeriod.EndDate));
                        command.Parameters.Add(new SQLiteParameter("@passwordValidityPeriodDay", data.PasswordExpirationDate.ValidDays));
                        command.Parameters.Add(new SQLiteParameter("@passwordValidityPeriodEnd", data.PasswordExpirationDate.ExpirationDate));
                        // As in InsertUser, the caller's object is changed to hold these fixed
                        // values.
                        data.SaveControl = 2;
                        data.OperatorRestrictionFunction = 0;
                        command.Parameters.Add(new SQLiteParameter("@saveControl", data.SaveControl));
                        command.Parameters.Add(new SQLiteParameter("@operatorRestrictionFunction", data.OperatorRestrictionFunction));
                        command.Parameters.Add(new SQLiteParameter("@passwordChangeNextLogin", data.PasswordChangeNextLogin));
                        command.Parameters.Add(new SQLiteParameter("@allowUserPasswordChange", data.AllowUserPasswordChange));
                        command.Parameters.Add(new SQLiteParameter("@textEdit", data.RecPlayOperationAuthority.TextEdit));
                        command.Parameters.Add(new SQLiteParameter("@playFlag", data.RecPlayOperationAuthority.PlayFlag));
                        command.Parameters.Add(new SQLiteParameter("@memo", data.RecPlayOperationAuthority.Memo));
                        command.Parameters.Add(new SQLiteParameter("@callReason", data.RecPlayOperationAuthority.CallReason));
                        command.Parameters.Add(new SQLiteParameter("@customerInfo", data.RecPlayOperationAuthority.CustomerInformation));
                        command.Parameters.Add(new SQLiteParameter("@wavCopy", data.RecPlayOperationAuthority.WavCopy));
                        command.Parameters.Add(new SQLiteParameter("@fileDelete", data.RecPlayOperationAuthority.FileDelete));
                        command.Parameters.Add(new SQLiteParameter("@textConvert", data.RecPlayOperationAuthority.TextConvert));
                        command.Parameters.Add(new SQLiteParameter("@systemSettings", data.OtherOperationAuthority.SystemSettings));
                        command.Parameters.Add(new SQLiteParameter("@securitySettings", data.OtherOperationAuthority.SecuritySettings));
                        command.Parameters.Add(new SQLiteParameter("@speechDictionarySettings", data.OtherOperationAuthority.SpeechDictionarySettings));
                        command.Parameters.Add(new SQLiteParameter("@registrationValueLog", data.OtherOperationAuthority.RegistrationValueLog));
                        command.Parameters.Add(new SQLiteParameter("@dataSaveTextSave", data.OtherOperationAuthority.DataSaveTextSave));
                        command.Parameters.Add(new SQLiteParameter("@analysis", data.OtherOperationAuthority.Analysis));
                        command.Parameters.Add(new SQLiteParameter("@alarmClear", data.OtherOperationAuthority.AlarmClear));
                        command.Parameters.Add(new SQLiteParameter("@summary", data.RecPlayOperationAuthority.Summary));

                        // A WHERE that matches no row still returns Success, because the row count
                        // is ignored.
                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_USER = "UPDATE t_User SET "
                                                + " ID = @Id"
                                                + ", UserId = @userId"
                                                + ", UserName = @userName"
                                                + ", UserPassword = @userPassword"
                                                + ", Protection = @protection"
                                                + ", UserValidityPeriodIndefinite = @userValidityPeriodIndefinite"
                                                + ", UserValidityPeriodStart = @userValidityPeriodStart"
                                                + ", UserValidityPeriodEnd = @userValidityPeriodEnd"
                                                + ", PasswordValidityPeriodDay = @passwordValidityPeriodDay"
                                                + ", PasswordValidityPeriodEnd = @passwordValidityPeriodEnd"
                                                + ", SaveControl = @saveControl"
                                                + ", OperatorRestrictionFunction = @operatorRestrictionFunction"
                                                + ", PasswordChangeNextLogin = @passwordChangeNextLogin"
                                                + ", AllowUserPasswordChange = @allowUserPasswordChange"
                                                + ", TextEdit = @textEdit"
                                                + ", PlayFlag = @playFlag"
                                                + ", Memo = @memo"
                                                + ", CallReason = @callReason"
                                                + ", CustomerInfo = @customerInfo"
                                                + ", WavCopy = @wavCopy"
                                                + ", FileDelete = @fileDelete"
                                                + ", TextConvert = @textConvert"
                                                + ", SystemSettings = @systemSettings"
                                                + ", SecuritySettings = @securitySettings"
                                                + ", SpeechDictionarySettings = @speechDictionarySettings"
                                                + ", RegistrationValueLog = @registrationValueLog"
                                                + ", DataSaveTextSave = @dataSaveTextSave"
                                                + ", Analysis = @analysis"
                                                + ", AlarmClear = @alarmClear"
                                                + ", Summary = @summary"
                                                + " WHERE {0} = {1};";

        /// <summary>
        /// t_Userの更新（パスワード）
        /// </summary>
        public TypeSqliteErrorCode UpdateUser(string userId, string newPassword, long periodEnd)
        {
            // Sets the stored password and its expiry end for the given UserId, and in the same
            // statement sets PasswordChangeNextLogin to 0.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_UPDATE_USER_PASSWORD;
                        command.Parameters.Add(new SQLiteParameter("@userId", userId));
                        command.Parameters.Add(new SQLiteParameter("@userPassword", newPassword));
                        command.Parameters.Add(new SQLiteParameter("@passwordValidityPeriodEnd", periodEnd));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User更新(パスワード)。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// The 0 is written literally; only the user ID, password and end value are bound.
        /// </summary>
        private static string SQL_UPDATE_USER_PASSWORD = "UPDATE t_User SET "
                                                            + " UserPassword = @userPassword"
                                                            + ", PasswordValidityPeriodEnd = @passwordValidityPeriodEnd"
                                                            + ", PasswordChangeNextLogin = 0"
                                                            + " WHERE UserId = @userId;";

        /// <summary>
        /// t_Userの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteUser(long id)
        {
            // Deletes by numeric ID formatted into the SQL; a missing ID still returns Success.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_DELETE_USER, id);

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_User削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_USER = "DELETE FROM t_User WHERE ID = {0};";



        /// <summary>
        /// t_Settingの検索
        /// </summary>
        public TypeSqliteErrorCode SelectSetting(ref List<InfoSetting.TableSettings> tables)
        {
            // Appends every t_Setting row as section, key, value and default strings, with no
            // ORDER BY. A GetString on a NULL column ends as ErrorException.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_SETTING;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                InfoSetting.TableSettings settings;

                                while (reader.Read())
                                {
                                    settings = new InfoSetting.TableSettings();
                                    settings.section = reader.GetString(0);
                                    settings.keyName = reader.GetString(1);
                                    settings.keyValue = reader.GetString(2);
                                    settings.defaultValue = reader.GetString(3);
                                    tables.Add(settings);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Setting検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_SETTING = "SELECT Section, KeyName, KeyValue, DefaultValue "
                                                 + "FROM t_Setting;";

        /// <summary>
        /// t_Settingの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateSetting(string section, string keyName, object keyValue)
        {
            // Sets KeyValue for the row matching both section and keyName. keyValue is typed
            // object and bound as passed; a pair with no row changes nothing and still returns
            // Success.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_UPDATE_SETTING;
                        command.Parameters.Add(new SQLiteParameter("@keyValue", keyValue));
                        command.Parameters.Add(new SQLiteParameter("@section", section));
                        command.Parameters.Add(new SQLiteParameter("@keyName", keyName));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Setting更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_SETTING = "UPDATE t_Setting SET "
                                                    + " KeyValue = @keyValue "
                                                    + "WHERE Section = @section AND KeyName = @keyName;";



        /// <summary>
        /// 検索結果表示項目テーブルの検索
        /// </summary>
        public TypeSqliteErrorCode SelectDispSearchResult(ref List<SettingDisplayItem> tables)
        {
            // Builds one SettingDisplayItem per t_DispSearchResult row, ordered by ColumnKey, with
            // current values at ordinals 0–4 and defaults at 5–9.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_DISP_SEARCH_RESULT;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                SettingDisplayItem displayItem;

                                while (reader.Read())
                                {
                                    displayItem = new SettingDisplayItem();
                                    displayItem.Datafield = reader.GetString(0);
                                    displayItem.Name = reader.GetString(1);
                                    displayItem.Display = reader.GetInt64(2);
                                    displayItem.Width = reader.GetInt64(3);
                                    displayItem.Position = reader.GetInt64(4);

                                    displayItem.DisplayItemDefault = new SettingDisplayItemDefault();
                                    displayItem.DisplayItemDefault.Name = reader.GetString(5);
                                    displayItem.DisplayItemDefault.Display = reader.GetInt64(6);
                                    displayItem.DisplayItemDefault.Width = reader.GetInt64(7);
                                    displayItem.DisplayItemDefault.Position = reader.GetInt64(8);
                                    // DefaultKey fills DisplayItemDefault.Key. The current
                                    // ColumnKey is used only for ordering and is not copied to the
                                    // item.
                                    displayItem.DisplayItemDefault.Key = reader.GetInt64(9);

                                    tables.Add(displayItem);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_DispSearchResult検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_DISP_SEARCH_RESULT = "SELECT DataField"
                                                                + ", ColumnName"
                                                                + ", ColumnDisplay"
                                                                + ", ColumnWidth"
                                                                + ", ColumnPosition"
                                                                + ", DefaultName"
                                                                + ", DefaultDisplay"
                                                                + ", DefaultWidth"
                                                                + ", DefaultPosition"
                                                                + ", DefaultKey"
                                                            + " FROM t_DispSearchResult"
                                                            + " ORDER BY ColumnKey;";

        /// <summary>
        /// 検索結果表示項目テーブルの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateDispSearchResult(string dataField, string name, long display, long width, long position, long order)
        {
            // Updates the row whose DataField matches. order is written to ColumnKey, the column
            // SelectDispSearchResult sorts by.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_UPDATE_DISP_SEARCH_RESULT;
                        command.Parameters.Add(new SQLiteParameter("@columnName", name));
                        command.Parameters.Add(new SQLiteParameter("@columnDisplay", display));
                        command.Parameters.Add(new SQLiteParameter("@columnWidth", width));
                        command.Parameters.Add(new SQLiteParameter("@columnPosition", position));
                        command.Parameters.Add(new SQLiteParameter("@columnKey", order));
                        command.Parameters.Add(new SQLiteParameter("@dataField", dataField));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_DispSearchResult更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_DISP_SEARCH_RESULT = "UPDATE t_DispSearchResult SET "
                                                            + " ColumnName = @columnName"
                                                            + ", ColumnDisplay = @columnDisplay"
                                                            + ", ColumnWidth = @columnWidth"
                                                            + ", ColumnPosition = @columnPosition"
                                                            + ", ColumnKey = @columnKey"
                                                            + " WHERE DataField = @dataField;";



        /// <summary>
        /// t_SpecificWordの検索
        /// </summary>
        public TypeSqliteErrorCode SelectSpecificWord(ref SettingSpecificWord tables)
        {
            // Groups WordName values into one list per TypeSpecificWord member, then exposes the
            // NgWord and RequiredWord lists as arrays.
            TypeSqliteErrorCode eRet;
            // One list per enum member, counted with Enum.GetValues; each slot is indexed by the
            // stored WordType number.
            int max = Enum.GetValues(typeof(InfoSetting.TypeSpecificWord)).Length;
            List<string>[] arrayTables = new List<string>[max];
            for (int i = 0; i < max; ++i)
            {
                arrayTables[i] = new List<string>();
            }

            try
            {
                eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_SPECIFIC_WORD;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    // The stored WordType is used directly as an array index. A
                                    // value outside 0..max-1 throws IndexOutOfRangeException,
                                    // which ends as ErrorException.
                                    arrayTables[reader.GetInt64(1)].Add(reader.GetString(2));
                                }

                                // Both arrays are assigned only after every row has been read. If
                                // reading throws, tables keeps its earlier arrays.
                                tables.NgWord = arrayTables[(int)InfoSetting.TypeSpecificWord.NgWord].ToArray();
                                tables.RequiredWord = arrayTables[(int)InfoSetting.TypeSpecificWord.RequiredWord].ToArray();
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_SpecificWord検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_SPECIFIC_WORD = "SELECT ID"
                                                        + ", WordType"
                                                        + ", WordName"
                                                        + " FROM t_SpecificWord"
                                                        + " ORDER BY ID, WordType;";

        /// <summary>
        /// t_SpecificWordの追加
        /// </summary>
        public TypeSqliteErrorCode InsertSpecificWord(long id, InfoSetting.TypeSpecificWord wordType, string wordName)
        {
            // Supplies both ID and WordType explicitly; UpdateSpecificWord later finds the row by
            // that pair.
            long tmp;

            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@id", id));
                        tmp = (long)wordType;
                        command.Parameters.Add(new SQLiteParameter("@wordType", tmp));
                        command.Parameters.Add(new SQLiteParameter("@wordName", wordName));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_SPECIFIC_WORD;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_SpecificWord追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_SPECIFIC_WORD = "INSERT INTO t_SpecificWord ( "
                                                        + "ID"
                                                        + ", WordType"
                                                        + ", WordName"
                                                        + ") VALUES( "
                                                        + "@id"
                                                        + ", @wordType"
                                                        + ", @wordName"
                                                        + ");";

        /// <summary>
        /// t_SpecificWordの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateSpecificWord(long id, InfoSetting.TypeSpecificWord wordType, string wordName)
        {
            // Finds the row by ID and WordType, both formatted into the SQL, and binds only the
            // new name.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_SPECIFIC_WORD, id, (long)wordType);
                        command.Parameters.Add(new SQLiteParameter("@wordName", wordName));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_SpecificWord更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_SPECIFIC_WORD = "UPDATE t_SpecificWord SET "
                                                        + " WordName = @wordName "
                                                        + "WHERE ID = {0} AND WordType = {1};";

        /// <summary>
        /// t_SpecificWordの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteSpecificWord()
        {
            // Deletes every row of t_SpecificWord; there is no single-word delete here.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_SPECIFIC_WORD;

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_SpecificWord削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_SPECIFIC_WORD = "DELETE FROM t_SpecificWord;";



        /// <summary>
        /// t_LanguageModelWordの検索
        /// </summary>
        public TypeSqliteErrorCode SelectLanguageModelWord(ref SettingAdditionalDictionary tables)
        {
            // Sorts Word/Reading pairs into one list per TypeWordDomain member and publishes five
            // of them as arrays. Rows are ordered by domain then WordId, so each array follows
            // WordId order.
            TypeSqliteErrorCode eRet;
            int max = Enum.GetValues(typeof(InfoSetting.TypeWordDomain)).Length;
            List<SettingDictionaryItem>[] arrayTables = new List<SettingDictionaryItem>[max];
            for (int i = 0; i < max; ++i)
            {
                arrayTables[i] = new List<SettingDictionaryItem>();
            }

            try
            {
                eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_LM_WORD;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                SettingDictionaryItem item;
                                while (reader.Read())
                                {
                                    item = new SettingDictionaryItem();
                                    item.Word = reader.GetString(1);
                                    item.Reading = reader.GetString(2);
                                    // WordDomain is used directly as the array index. A value
                                    // outside the enum's member count throws and the call returns
                                    // ErrorException.
                                    arrayTables[reader.GetInt64(0)].Add(item);
                                }

                                // These arrays are assigned only after the whole read succeeds; on
                                // an error tables keeps its earlier arrays.
                                tables.FirstName = arrayTables[(int)InfoSetting.TypeWordDomain.FirstName].ToArray();
                                tables.LastName = arrayTables[(int)InfoSetting.TypeWordDomain.LastName].ToArray();
                                tables.PlaceName = arrayTables[(int)InfoSetting.TypeWordDomain.PlaceName].ToArray();
                                tables.ProductName = arrayTables[(int)InfoSetting.TypeWordDomain.ProductName].ToArray();
                                tables.CorporateName = arrayTables[(int)InfoSetting.TypeWordDomain.CorporateName].ToArray();
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_LanguageModelWord検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// WordId is selected at ordinal 3 and used for sorting, but the loop never reads it.
        /// </summary>
        private static string SQL_SELECT_LM_WORD = "SELECT WordDomain"
                                                    + ", WordName"
                                                    + ", WordReading"
                                                    + ", WordId"
                                                    + " FROM t_LanguageModelWord"
                                                    + " ORDER BY WordDomain, WordId;";

        /// <summary>
        /// t_LanguageModelWordの追加
        /// </summary>
        public TypeSqliteErrorCode InsertLanguageModelWord(InfoSetting.TypeWordDomain type, string name, string reading, long id)
        {
            // Inserts one word with its domain stored as an integer; all four values are bound.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@wordDomain", (long)type));
                        command.Parameters.Add(new SQLiteParameter("@wordName", name));
                        command.Parameters.Add(new SQLiteParameter("@wordReading", reading));
                        command.Parameters.Add(new SQLiteParameter("@wordId", id));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_LM_WORD;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_LanguageModelWord追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_LM_WORD = "INSERT INTO t_LanguageModelWord ( "
                                                        + "WordDomain"
                                                        + ", WordName"
                                                        + ", WordReading"
                                                        + ", WordId"
                                                        + ") VALUES( "
                                                        + "@wordDomain"
                                                        + ", @wordName"
                                                        + ", @wordReading"
                                                        + ", @wordId"
                                                        + ");";

        /// <summary>
        /// t_LanguageModelWordの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateLanguageModelWord(InfoSetting.TypeWordDomain type, string name, string reading, long id)
        {
            // The row is found by WordDomain and WordName, so only the reading and WordId can
            // change here, not the name.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_LM_WORD, (long)type);
                        command.Parameters.Add(new SQLiteParameter("@wordReading", reading));
                        command.Parameters.Add(new SQLiteParameter("@wordId", id));
                        command.Parameters.Add(new SQLiteParameter("@wordName", name));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_LanguageModelWord更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_LM_WORD = "UPDATE t_LanguageModelWord SET "
                                                 + " WordReading = @wordReading"
                                                 + ", WordId = @wordId "
                                                 + "WHERE WordDomain = {0} AND WordName = @wordName;";

        /// <summary>
        /// t_LanguageModelWordの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteLanguageModelWord()
        {
            // Deletes every row of t_LanguageModelWord.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_LM_WORD;

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_LanguageModelWord削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_LM_WORD = "DELETE FROM t_LanguageModelWord;";



        /// <summary>
        /// t_WordReplaceの検索
        /// </summary>
        public TypeSqliteErrorCode SelectWordReplace(ref Dictionary<long, SettingWordReplace> tables, int maxSearchWord)
        {
            // Reads each t_WordReplace row into a SettingWordReplace keyed by ID, copying
            // maxSearchWord search columns starting at ordinal 2.
            TypeSqliteErrorCode eRet;

            try
            {
                eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_REPLACE_WORD;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                SettingWordReplace item;
                                long id;

                                while (reader.Read())
                                {
                                    item = new SettingWordReplace();
                                    // The SELECT has ten search columns at ordinals 2–11. A
                                    // maxSearchWord above 10 reads past the last column and
                                    // throws, ending as ErrorException; a smaller value ignores
                                    // the rest. Example: 3 reads SearchWord_01 to 03.
                                    item.SearchWord = new string[maxSearchWord];

                                    id = reader.GetInt64(0);
                                    item.ReplaceWord = reader.GetString(1);
                                    for (int i = 0; i < item.SearchWord.Length; ++i) 
                                    {
                                        item.SearchWord[i] = reader.GetString(i + 2);
                                    }

                                    // Dictionary.Add throws if the caller's dictionary already
                                    // holds this ID.
                                    tables.Add(id, item);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_WordReplace検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_REPLACE_WORD = "SELECT ID"
                                                       + ", ReplaceWord"
                                                       + ", SearchWord_01"
                                                       + ", SearchWord_02"
                                                       + ", SearchWord_03"
                                                       + ", SearchWord_04"
                                                       + ", SearchWord_05"
                                                       + ", SearchWord_06"
                                                       + ", SearchWord_07"
                                                       + ", SearchWord_08"
                                                       + ", SearchWord_09"
                                                       + ", SearchWord_10"
                                                       + " FROM t_WordReplace"
                                                       + " ORDER BY ID;";

        /// <summary>
        /// t_WordReplaceの追加
        /// </summary>
        public TypeSqliteErrorCode InsertWordReplace(long id, string replaceWord, string[] searchWord, int count)
        {

            // Binds count search-word parameters, padding with empty strings once searchWord runs
            // out. Example: count 10 with three words binds 01–03 to them and 04–10 to "". The
            // INSERT refers to all ten parameters.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@id", id));
                        command.Parameters.Add(new SQLiteParameter("@replaceWord", replaceWord));
                        for (int i = 0; i < count; ++i)
                        {
                            if (i < searchWord.Length)
                            {
                                // {0:00} pads to two digits, so i = 0 gives @searchWord_01 and i =
                                // 9 gives @searchWord_10, matching the placeholder names.
                                command.Parameters.Add(new SQLiteParameter("@searchWord_" + string.Format("{0:00}", (i + 1)), searchWord[i]));
                            }
                            else 
                            {
                                command.Parameters.Add(new SQLiteParameter("@searchWord_" + string.Format("{0:00}", (i + 1)), string.Empty));
                            }
                        }

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_REPLACE_WORD;

                        // Plain ExecuteNonQuery: unlike the other inserts in this class, no rowid
                        // check follows.
                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_WordReplace追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_REPLACE_WORD = "INSERT INTO t_WordReplace ( "
                                                        + "ID"
                                                        + ", ReplaceWord"
                                                        + ", SearchWord_01"
                                                        + ", SearchWord_02"
                                                        + ", SearchWord_03"
                                                        + ", SearchWord_04"
                                                        + ", SearchWord_05"
                                                        + ", SearchWord_06"
                                                        + ", SearchWord_07"
                                                        + ", SearchWord_08"
                                                        + ", SearchWord_09"
                                                        + ", SearchWord_10"
                                                        + ") VALUES( "
                                                        + "@id"
                                                        + ", @replaceWord"
                                                        + ", @searchWord_01"
                                                        + ", @searchWord_02"
                                                        + ", @searchWord_03"
                                                        + ", @searchWord_04"
                                                        + ", @searchWord_05"
                                                        + ", @searchWord_06"
                                                        + ", @searchWord_07"
                                                        + ", @searchWord_08"
                                                        + ", @searchWord_09"
                                                        + ", @searchWord_10"
                                                        + ");";

        /// <summary>
        /// t_WordReplaceの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateWordReplace(long id, string replaceWord, string[] searchWord, int count)
        {
            // Same binding scheme as InsertWordReplace, with the row chosen by ID formatted into
            // the SQL.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_REPLACE_WORD, id);
                        command.Parameters.Add(new SQLiteParameter("@replaceWord", replaceWord));
                        for (int i = 0; i < count; ++i)
                        {
                            if (i < searchWord.Length)
                            {
                                command.Parameters.Add(new SQLiteParameter("@searchWord_" + string.Format("{0:00}", (i + 1)), searchWord[i]));
                            }
                            else 
                            {
                                command.Parameters.Add(new SQLiteParameter("@searchWord_" + string.Format("{0:00}", (i + 1)), string.Empty));
                            }
                        }

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_WordReplace更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_REPLACE_WORD = "UPDATE t_WordReplace SET "
                                                      + " ReplaceWord = @replaceWord"
                                                      + ", SearchWord_01 = @searchWord_01"
                                                      + ", SearchWord_02 = @searchWord_02"
                                                      + ", SearchWord_03 = @searchWord_03"
                                                      + ", SearchWord_04 = @searchWord_04"
                                                      + ", SearchWord_05 = @searchWord_05"
                                                      + ", SearchWord_06 = @searchWord_06"
                                                      + ", SearchWord_07 = @searchWord_07"
                                                      + ", SearchWord_08 = @searchWord_08"
                                                      + ", SearchWord_09 = @searchWord_09"
                                                      + ", SearchWord_10 = @searchWord_10"
                                                      + " WHERE ID = {0};";

        /// <summary>
        /// t_WordReplaceの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteWordReplace()
        {
            // Deletes every row of t_WordReplace.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_REPLACE_WORD;

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_WordReplace削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_REPLACE_WORD = "DELETE FROM t_WordReplace;";



        /// <summary>
        /// t_RemoveFiller
        /// </summary>
        public TypeSqliteErrorCode SelectRemoveFiller(ref Dictionary<long, string> tables)
        {
            // Adds ID→Filler pairs in ID order. A key already in the caller's dictionary throws
            // and ends as ErrorException.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_REMOVE_FILLER;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                long key;
                                string value;

                                while (reader.Read())
                                {
                                    key = reader.GetInt64(0);
                                    value = reader.GetString(1);

                                    tables.Add(key, value);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_RemoveFiller検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_REMOVE_FILLER = "SELECT ID"
                                                       + ", Filler"
                                                       + " FROM t_RemoveFiller"
                                                       + " ORDER BY ID;";

        /// <summary>
        /// t_RemoveFillerの追加
        /// </summary>
        public TypeSqliteErrorCode InsertRemoveFiller(long id, string filler)
        {
            // Inserts one filler with an explicit ID, followed by the usual rowid check.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@id", id));
                        command.Parameters.Add(new SQLiteParameter("@filler", filler));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_REMOVE_FILLER;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_RemoveFiller追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_REMOVE_FILLER = "INSERT INTO t_RemoveFiller ( "
                                                       + "ID"
                                                       + ", Filler"
                                                       + ") VALUES( "
                                                       + "@id"
                                                       + ", @filler"
                                                       + ");";

        /// <summary>
        /// t_RemoveFillerの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateRemoveFiller(long id, string filler)
        {
            // Replaces the filler text for one ID, which is formatted into the SQL.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_REMOVE_FILLER, id);
                        command.Parameters.Add(new SQLiteParameter("@filler", filler));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_RemoveFiller更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_REMOVE_FILLER = "UPDATE t_RemoveFiller SET "
                                                       + " Filler = @filler "
                                                       + "WHERE ID = {0};";

        /// <summary>
        /// t_RemoveFillerの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteRemoveFiller()
        {
            // Deletes every row of t_RemoveFiller.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_REMOVE_FILLER;

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_RemoveFiller削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_REMOVE_FILLER = "DELETE FROM t_RemoveFiller;";


        /// <summary>
        /// t_BaseLanguageModelの検索
        /// </summary>
        public TypeSqliteErrorCode SelectBaseLanguageModel(ref List<InfoSetting.TableBaseLanguageModel> tables)
        {
            // Appends every t_BaseLanguageModel row in ID order to the caller's list.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_SELECT_BASE_LM;

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                InfoSetting.TableBaseLanguageModel item;
                                while (reader.Read())
                                {
                                    item = new InfoSetting.TableBaseLanguageModel();
                                    item.Id = reader.GetInt64(0);
                                    item.ModelName = reader.GetString(1);
                                    item.DisplayName = reader.GetString(2);
                                    item.UserModelNumber = reader.GetInt64(3);
                                    tables.Add(item);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_BaseLanguageModel検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_SELECT_BASE_LM = "SELECT ID, ModelName, DisplayName, UserModelNumber"
                                                 + " FROM t_BaseLanguageModel"
                                                 + " ORDER BY ID;";

        /// <summary>
        /// t_BaseLanguageModelの追加
        /// </summary>
        public TypeSqliteErrorCode InsertBaseLanguageModel(InfoSetting.TableBaseLanguageModel item)
        {
            // Inserts with the ID taken from item.Id rather than chosen by the database.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.Parameters.Add(new SQLiteParameter("@id", item.Id));
                        command.Parameters.Add(new SQLiteParameter("@modelName", item.ModelName));
                        command.Parameters.Add(new SQLiteParameter("@displayName", item.DisplayName));
                        command.Parameters.Add(new SQLiteParameter("@userModelNumber", item.UserModelNumber));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_BASE_LM;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_BaseLanguageModel追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_BASE_LM = "INSERT INTO t_BaseLanguageModel ( "
                                                 + "ID"
                                                 + ", ModelName"
                                                 + ", DisplayName"
                                                 + ", UserModelNumber"
                                                 + ") VALUES( "
                                                 + "@id"
                                                 + ", @modelName"
                                                 + ", @displayName"
                                                 + ", @userModelNumber"
                                                 + ");";

        /// <summary>
        /// t_BaseLanguageModelの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateBaseLanguageModel(long id, long userModelNumber)
        {
            // Changes only UserModelNumber for the given ID.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_BASE_LM, id);
                        command.Parameters.Add(new SQLiteParameter("@userModelNumber", userModelNumber));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_BaseLanguageModel更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_BASE_LM = "UPDATE t_BaseLanguageModel SET "
                                                 + " UserModelNumber = @userModelNumber "
                                                 + "WHERE ID = {0};";

        /// <summary>
        /// t_BaseLanguageModelの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteBaseLanguageModel(string modelName)
        {
            // Deletes every row with the given ModelName, which is bound as a parameter.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_BASE_LM;
                        command.Parameters.Add(new SQLiteParameter("@modelName", modelName));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_BaseLanguageModel削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_BASE_LM = "DELETE FROM t_BaseLanguageModel WHERE ModelName = @modelName;";


        /// <summary>
        /// t_UserLanguageModelの検索
        /// </summary>
        public TypeSqliteErrorCode SelectUserLanguageModel(ref List<InfoSetting.TableUserLanguageModel> tables, bool all)
        {
            // all set to true reads every row; false keeps only rows whose ModelSelect is 0 or
            // more. Both are sorted by BaseModel then ModelType.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (all)
                        {
                            command.CommandText = SQL_SELECT_USER_LM_ALL;
                        }
                        else
                        {
                            command.CommandText = SQL_SELECT_USER_LM;
                        }

                        eRet = ExecutePrepare(command);
                        if (TypeSqliteErrorCode.Success == eRet)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                InfoSetting.TableUserLanguageModel item;
                                while (reader.Read())
                                {
                                    item = new InfoSetting.TableUserLanguageModel();
                                    item.ModelType = reader.GetInt64(0);
                                    item.BaseModel = reader.GetInt64(1);
                                    item.ModelName = reader.GetString(2);
                                    item.DisplayName = reader.GetString(3);
                                    item.ModelSelect = reader.GetInt64(4);
                                    tables.Add(item);
                                }
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_UserLanguageModel検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// Rows with a negative ModelSelect are left out here and included by the ALL query below.
        /// </summary>
        private static string SQL_SELECT_USER_LM = "SELECT ModelType, BaseModel, ModelName, DisplayName, ModelSelect"
                                                 + " FROM t_UserLanguageModel"
                                                 + " WHERE ModelSelect >= 0"
                                                 + " ORDER BY BaseModel, ModelType;";

        private static string SQL_SELECT_USER_LM_ALL = "SELECT ModelType, BaseModel, ModelName, DisplayName, ModelSelect"
                                                 + " FROM t_UserLanguageModel"
                                                 + " ORDER BY BaseModel, ModelType;";

        /// <summary>
        /// t_UserLanguageModelの追加
        /// </summary>
        public TypeSqliteErrorCode InsertUserLanguageModel(InfoSetting.TypeLM_ModelType modelType, long baseModel, string modelName, string displayName, InfoSetting.TypeLM_ModelSelect select)
        {
            // Both enums are converted to long before binding.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        long tmp = (long)modelType;
                        command.Parameters.Add(new SQLiteParameter("@modelType", tmp));
                        command.Parameters.Add(new SQLiteParameter("@baseModel", baseModel));
                        command.Parameters.Add(new SQLiteParameter("@modelName", modelName));
                        command.Parameters.Add(new SQLiteParameter("@displayName", displayName));
                        tmp = (long)select;
                        command.Parameters.Add(new SQLiteParameter("@modelSelect", tmp));

                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_USER_LM;

                        eRet = ExecuteNonQueryInsert(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_UserLanguageModel追加。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_INSERT_USER_LM = "INSERT INTO t_UserLanguageModel ( "
                                                 + "ModelType"
                                                 + ", BaseModel"
                                                 + ", ModelName"
                                                 + ", DisplayName"
                                                 + ", ModelSelect"
                                                 + ") VALUES( "
                                                 + "@modelType"
                                                 + ", @baseModel"
                                                 + ", @modelName"
                                                 + ", @displayName"
                                                 + ", @modelSelect"
                                                 + ");";

        /// <summary>
        /// t_UserLanguageModelの更新
        /// </summary>
        public TypeSqliteErrorCode UpdateUserLanguageModel(string modelName, InfoSetting.TypeLM_ModelSelect select)
        {
            // Updates ModelSelect on every row whose ModelName matches, so rows sharing a name all
            // change.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_UPDATE_USER_LM;
                        command.Parameters.Add(new SQLiteParameter("@modelSelect", (long)select));
                        command.Parameters.Add(new SQLiteParameter("@modelName", modelName));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_UserLanguageModel更新。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_UPDATE_USER_LM = "UPDATE t_UserLanguageModel SET "
                                                 + " ModelSelect = @modelSelect "
                                                 + "WHERE ModelName = @modelName;";

        /// <summary>
        /// t_UserLanguageModelの削除
        /// </summary>
        public TypeSqliteErrorCode DeleteUserLanguageModel(string modelName)
        {
            // Deletes every row with the given ModelName.
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus(true);
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = SQL_DELETE_USER_LM;
                        command.Parameters.Add(new SQLiteParameter("@modelName", modelName));

                        eRet = ExecuteNonQuery(command);
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_UserLanguageModel削除。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        private static string SQL_DELETE_USER_LM = "DELETE FROM t_UserLanguageModel WHERE ModelName = @modelName;";


        /// <summary>
        /// t_Versionの検索
        /// </summary>
        public TypeSqliteErrorCode SelectVersion(string file, ref string version)
        {
            try
            {
                TypeSqliteErrorCode eRet = CheckStatus();
                if (TypeSqliteErrorCode.Success == eRet)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        // Any file name other than DATABASE_FILE_INDEX, including an unknown one,
                        // reads t_VersionSetting.
                        if (file == DATABASE_FILE_INDEX)
                        {
                            command.CommandText = string.Format(SQL_SELECT_VERSION, DATABASE_TABLE_VERSION_INDEX);
                        }
                        else
                        {
                            command.CommandText = string.Format(SQL_SELECT_VERSION, DATABASE_TABLE_VERSION_SETTING);
                        }

                        // The Prepare result is kept in eRet, but the reader below is opened
                        // either way. If the table is missing, ExecuteReader throws and the catch
                        // returns ErrorException.
                        eRet = ExecutePrepare(command);

                        //エラーにしない
                        using (SQLiteDataReader reader = ExecuteReader(command))
                        {
                            if (reader.Read())
                            {
                                version = string.Format("{0}.{1}.{2}.{3}",
                                    reader.GetInt64(0),
                                    reader.GetInt64(1),
                                    reader.GetInt64(2),
                                    reader.GetInt64(3));
                            }
                        }
                    }
                }

                return eRet;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。t_Version検索。{0}", ex.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }
        }
        /// <summary>
        /// {0} is the version table chosen above; only the first row is read.
        /// </summary>
        private static string SQL_SELECT_VERSION = "SELECT Major, Minor, Revision, Release FROM {0};";

        //--------------------
        // プライベート
        //--------------------
        /// <summary>
        /// SQLite機能状態確認
        /// </summary>
        private TypeSqliteErrorCode CheckStatus(bool transaction = false)
        {
            //SQLite状態確認
            if ((null == _connection) || (ConnectionState.Closed == _connection.State))
            {
                // Both a null connection and one in ConnectionState.Closed end here; any other
                // state passes.
                WriteLog("データベースエラー。データベースクローズ。", true);
                return TypeSqliteErrorCode.ErrorClose;
            }

            //SQLite状態確認(トランザクション)
            if (transaction)
            {
                // Reads pass transaction = false and skip this check. Every table insert, update
                // and delete passes true, so each needs BeginTransaction first.
                if (null == _transaction)
                {
                    WriteLog("データベースエラー。トランザクション終了。", true);
                    return TypeSqliteErrorCode.ErrorCloseTransaction;
                }
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// テーブル名からデータベースファイル名を返す
        /// </summary>
        /// <param name="table">テーブル名</param>
        /// <returns>データベースファイル名</returns>
        public string GetDatabaseName(string table)
        {
            // Compares lower-cased names, so "T_INDEX" and "t_index" both map to the index file.
            // Any name not in the list, including an unknown one, gets DATABASE_FILE_SETTING. A
            // null table throws from ToLower, and this method has no catch.
            for (int i = 0; i < DATABASE_TABLE_LIST_INDEX.Length; i++)
            {
                if (table.ToLower() == DATABASE_TABLE_LIST_INDEX[i].ToLower())
                {
                    return DATABASE_FILE_INDEX;
                }
            }

            return DATABASE_FILE_SETTING;
        }


        /// <summary>
        /// sqlファイルを読み込んでテキストとして返す
        /// </summary>
        /// <param name="path">.sqlファイル名（例：resources/sql/CreateTableIndex.sql）</param>
        public string LoadSqlFile(string path)
        {
            // Reads an embedded resource of the executing assembly as UTF-8 text. Returns null
            // without logging when no resource has that name, and null after logging when reading
            // fails.
            string text = null;

            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                // The name must match the manifest resource name exactly; for an unknown name
                // GetManifestResourceInfo gives null and no stream is opened.
                if (asm.GetManifestResourceInfo(path) != null)
                {
                    using (Stream s = asm.GetManifestResourceStream(path))
                    {
                        using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
                        {
                            text = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("データベースエラー。埋め込みリソース取得失敗。{0}", ex.Message), true);
                text = null;
            }

            return text;
        }

        /// <summary>
        /// ＤＢログ出力(error)
        /// </summary>
        public void WriteLog(string msg, bool error)
        {
            // error true logs at Error level and false at Info; every call in this class passes
            // true.
            if (error)
            {
                Log.WriteLog(msg, Log.TypeNLog.Error);
            }
            else
            {
                Log.WriteLog(msg, Log.TypeNLog.Info);
            }
        }

        /// <summary>
        /// ＤＢログ出力(SQLiteCommand)
        /// </summary>
        public void WriteLog(SQLiteCommand command)
        {
            // Logs the command's SQL text, then all its parameters on one line as name:value pairs
            // separated by ", ", both at Error level. A null command logs nothing.
            if (null != command) 
            {
                if (null != command.CommandText) 
                {
                    Log.WriteLog(command.CommandText, Log.TypeNLog.Error);
                }
            }

            if (null != command)
            {
                if (null != command.Parameters)
                {
                    if (0 < command.Parameters.Count)
                    {
                        StringBuilder log = new StringBuilder();
                        for (int i = 0; i < command.Parameters.Count; ++i)
                        {
                            // Parameters with a null name or a null value are left out of the
                            // line.
                            if ((null != command.Parameters[i].ParameterName) && (null != command.Parameters[i].Value)) 
                            {
                                log.Append(command.Parameters[i].ParameterName);
                                log.Append(":");
                                // Values whose parameter name ends in "Password", ignoring case,
                                // are masked. @userPassword is written as @userPassword:***, while
                                // @passwordValidityPeriodEnd is shown in full because its name
                                // ends differently.
                                if (command.Parameters[i].ParameterName.EndsWith("Password", StringComparison.OrdinalIgnoreCase))
                                {
                                    log.Append("***");
                                }
                                else
                                {
                                    log.Append(command.Parameters[i].Value.ToString());
                                }
                                if (i < command.Parameters.Count - 1) 
                                {
                                    log.Append(", ");
                                }
                            }
                        }
                        Log.WriteLog(log.ToString(), Log.TypeNLog.Error);
                    }
                }
            }
        }
    }
}
