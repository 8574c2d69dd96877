/*
 * Wraps one SQLite connection and at most one open transaction, mainly for reading and changing
 * rows of the t_Index table, and reports each outcome as a TypeSqliteErrorCode instead of
 * throwing. A caller opens a file with ConnectionOpen. Read methods then need only that open
 * connection, while every insert, update and delete first needs BeginTransaction and ends with
 * CommitTransaction or RollbackTransaction; CheckStatus enforces both rules before any SQL is
 * built. The Execute helpers run the commands, catch exceptions, log them through WriteLog and map
 * them to codes, except ExecuteReader, which rethrows so the calling method's own catch turns the
 * failure into ErrorException. Row values from a record travel as named parameters, while ids,
 * times, record states and limits are written into the SQL text with string.Format.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace VRRS100.Logic.Database
{
    /// <summary>
    /// Holds the connection and transaction as shared instance state, so one instance serves one
    /// database file at a time and its methods rely on the call order described by CheckStatus.
    /// </summary>
    public class SQLiteDB : IDisposable
    {
        #region<Enum>
        /// <summary>
        /// Success is 0 and every failure code is 100 or above, so callers can compare against
        /// Success alone to detect any failure.
        /// </summary>
        public enum TypeSqliteErrorCode : long
        {
            Success = 0,
            ErrorException = 100,
            ErrorSqlException = 101,
            /// <summary>
            /// Returned by ConnectionOpen when the path is null or empty, before any existing
            /// connection is touched.
            /// </summary>
            ErrorFileUnKnown = 102,
            /// <summary>
            /// Returned by CheckStatus when there is no connection object or its state is Closed.
            /// </summary>
            ErrorClose = 103,
            /// <summary>
            /// Returned by CheckStatus for write methods when no transaction has been begun, or the
            /// last one was already committed or rolled back.
            /// </summary>
            ErrorCloseTransaction = 104,
            /// <summary>
            /// Returned by ExecuteNonQueryInsert when the row-id query produced no row, so the id
            /// stayed at its start value of -1.
            /// </summary>
            ErrorLastId = 105,
            /// <summary>
            /// Returned by SelectTableJsonList when reading rows takes longer than
            /// SELECT_JSON_TIMEOUT.
            /// </summary>
            ErrorTimeout = 106,
            ErrorFileExist = 107,
            /// <summary>
            /// Returned by the UpdateIndex overloads that take id text when the id list or column
            /// name fails its pattern.
            /// </summary>
            ErrorData = 108,
        }
        #endregion
        #region<Fields>
        /// <summary>
        /// Null until ConnectionOpen runs and again after ConnectionClose; CheckStatus treats null
        /// the same as a closed connection.
        /// </summary>
        private SQLiteConnection _connection;
        /// <summary>
        /// Non-null only between a successful BeginTransaction and the following commit or
        /// rollback; CheckStatus(true) keys off this reference alone.
        /// </summary>
        private SQLiteTransaction _transaction;

        /// <summary>
        /// 30 * 1000 = 30000 milliseconds, the cumulative time SelectTableJsonList allows for
        /// opening the reader and building rows before it stops.
        /// </summary>
        public const long SELECT_JSON_TIMEOUT = (30 * 1000);
        /// <summary>
        /// Tables listed here live in the index file; GetDatabaseName compares against this list,
        /// so a table added to the index file must be added here too.
        /// </summary>
        public readonly string[] DATABASE_TABLE_LIST_INDEX = new string[] { DATABASE_TABLE_INDEX, DATABASE_TABLE_TR_MANUAL, DATABASE_TABLE_USER_WORK, DATABASE_TABLE_NOTIFICATION, DATABASE_TABLE_VERSION_INDEX };
        /// <summary>
        /// Returned by GetDatabaseName for any table not found in DATABASE_TABLE_LIST_INDEX.
        /// </summary>
        public const string DATABASE_FILE_SETTING = "setting_caltevex.db";
        public const string DATABASE_FILE_INDEX = "index_caltevex.db";
        public const string DATABASE_TABLE_INDEX = "t_Index";
        public const string DATABASE_TABLE_TR_MANUAL = "t_TranscriptionManual";
        public const string DATABASE_TABLE_USER_WORK = "t_UserWork";
        public const string DATABASE_TABLE_NOTIFICATION = "t_Notification";
        public const string DATABASE_TABLE_VERSION_INDEX = "t_VersionIndex";
        public const string DATABASE_TABLE_USER = "t_User";
        public const string DATABASE_TABLE_VERSION_SETTING = "t_VersionSetting";

        private const string SQL_VACUUM = "VACUUM;";
        /// <summary>
        /// {0} is the column list and {1} the table name, both written into the text as given;
        /// SelectTableJsonList appends any WHERE or ORDER text after this.
        /// </summary>
        private const string SQL_SELECT_TABLE = "SELECT {0} FROM {1}";
        /// <summary>
        /// LAST_INSERT_ROWID() returns the row id of the latest insert made on the same connection,
        /// so it must run on the connection that ran the insert.
        /// </summary>
        private static string SQL_LAST_INSERT_ID = "SELECT LAST_INSERT_ROWID();";
        /// <summary>
        /// Picks ids whose Record is at least {0}, oldest first by start time and then
        /// milliseconds, capped at {1} rows; the only caller passes 1 for {0}.
        /// </summary>
        private const string SQL_SELECT_INDEX_DELETE_COUNT_ID =
            "SELECT ID FROM t_Index " +
            "WHERE Record >= {0} " +
            "ORDER BY RecStartDateTime, RecStartMillisec " +
            "LIMIT {1};";
        /// <summary>
        /// Orders by RecStartDateTime only, with no Record filter, so rows starting in the same
        /// second come back in whatever order SQLite returns them.
        /// </summary>
        private const string SQL_SELECT_INDEX_DELETE_LIST =
            "SELECT ID, FileName FROM t_Index " +
            "ORDER BY RecStartDateTime " +
            "LIMIT {0};";
        /// <summary>
        /// Returns every row in one Record state with no limit, in ascending ID order.
        /// </summary>
        private const string SQL_SELECT_INDEX_DELETE_RECORD =
            "SELECT ID, FileName FROM t_Index " +
            "WHERE Record = {0} " +
            "ORDER BY ID;";
        /// <summary>
        /// COUNT always yields one row, so a state with no rows gives "0" rather than NULL.
        /// </summary>
        private static string SQL_SELECT_INDEX_COUNT =
            "SELECT COUNT(ID) FROM t_Index " +
            "WHERE Record = {0};";
        /// <summary>
        /// SUM over no rows yields NULL; ExecuteScalar turns that DBNull into an empty string,
        /// which SelectIndexFileSize maps to 0.
        /// </summary>
        private static string SQL_SELECT_INDEX_FILE_SIZE =
            "SELECT SUM(FileSize) FROM t_Index " +
            "WHERE Record = {0};";
        /// <summary>
        /// The reader in SelectIndex(ref index) reads these columns by position 0 to 35, with
        /// Lattice at 23, so inserting or reordering a column means shifting every ordinal after
        /// it.
        /// </summary>
        private static string SQL_SELECT_INDEX =
            "SELECT RecStartDateTime, RecStartMillisec, RecEndDateTime, RecEndMillisec, RecTime " +
            ", DeviceId, DeviceName, CustomerId, CustomerName, OperatorId " +
            ", OperatorName, LoginName, FullName, PlayFlag, CallReason " +
            ", RecordingMethod, FileSplit, Record, Server, Memo " +
            ", FileName, FileSize, TranscribeResult, Lattice, Keywords1 " +
            ", Keywords2, WordConfidence, OperatorPercentage, SpeakingSpeed, CoveringCount " +
            ", AizuchiCount, NGWordsCount, RequiredWordsCount, Address, PartyAddress, CallingCalled " +
            "FROM t_Index " +
            "WHERE ID = {0};";
        /// <summary>
        /// Identifies a row by start second, start millisecond and RecTime together; ID is not part
        /// of the match.
        /// </summary>
        private static string SQL_SELECT_INDEX_ID =
            "SELECT ID FROM t_Index " +
            "WHERE RecStartDateTime = {0} " +
            "AND RecStartMillisec = {1} " +
            "AND RecTime = {2};";
        /// <summary>
        /// Both bounds are inclusive, ID comes first, and Lattice, Keywords1 and Keywords2 are left
        /// out, so from WordConfidence on the ordinals differ from SQL_SELECT_INDEX: WordConfidence
        /// is 24 here but 26 there.
        /// </summary>
        private static string SQL_SELECT_INDEX_RANGE =
            "SELECT ID, RecStartDateTime, RecStartMillisec, RecEndDateTime, RecEndMillisec, RecTime " +
            ", DeviceId, DeviceName, CustomerId, CustomerName, OperatorId " +
            ", OperatorName, LoginName, FullName, PlayFlag, CallReason " +
            ", RecordingMethod, FileSplit, Record, Server, Memo " +
            ", FileName, FileSize, TranscribeResult " +
            ", WordConfidence, OperatorPercentage, SpeakingSpeed, CoveringCount " +
            ", AizuchiCount, NGWordsCount, RequiredWordsCount, Address, PartyAddress, CallingCalled " +
            "FROM t_Index " +
            "WHERE RecStartDateTime >= {0} " +
            "AND RecStartDateTime <= {1} " +
            ";";
        private const string SQL_INSERT_INDEX =
            "INSERT INTO t_Index ( " +
            "RecStartDateTime, RecStartMillisec, RecEndDateTime, RecEndMillisec, RecTime " +
            ", DeviceId, DeviceName, CustomerId, CustomerName, OperatorId " +
            ", OperatorName, LoginName, FullName, PlayFlag, CallReason " +
            ", RecordingMethod, FileSplit, Record, Server, Memo " +
            ", FileName, FileSize, TranscribeResult, Lattice, Keywords1 " +
            ", Keywords2, WordConfidence, OperatorPercentage, SpeakingSpeed, CoveringCount " +
            ", AizuchiCount, NGWordsCount, RequiredWordsCount, Address, PartyAddress, CallingCalled " +
            ") VALUES( " +
            "@recStartDateTime, @recStartMillisec, @recEndDateTime, @recEndMillisec, @recTime " +
            ", @deviceId, @deviceName, @customerId, @customerName, @operatorId " +
            ", @operatorName, @loginName, @fullName, @playFlag, @callReason " +
            ", @recordingMethod, @fileSplit, @record, @server, @memo " +
            ", @fileName, @fileSize, @transcribeResult, @lattice, @keywords1 " +
            ", @keywords2, @wordConfidence, @operatorPercentage, @speakingSpeed, @coveringCount " +
            ", @aizuchiCount, @ngWordsCount, @requiredWordsCount, @address, @partyAddress, @callingCalled " +
            ");";

        /// <summary>
        /// Only the new value is a parameter; the column name {0} and the id list {1} are pasted in
        /// as text, which is why UpdateIndex checks both against PATTERN_COLUMN and PATTERN_ID_LIST
        /// first.
        /// </summary>
        private static string SQL_UPDATE_INDEX =
            "UPDATE t_Index SET " +
            " {0} = @value " +
            "WHERE ID IN({1});";
        /// <summary>
        /// Sets one result value for every listed id and at the same time resets Lattice to NULL
        /// and both keyword columns to empty strings.
        /// </summary>
        private static string SQL_UPDATE_INDEX_TRANSCRIBE =
            "UPDATE t_Index SET " +
            " TranscribeResult = @transcribeResult, " +
            "Lattice = null, " +
            "Keywords1 = '', " +
            "Keywords2 = '' " +
            "WHERE ID IN({0});";
        /// <summary>
        /// Changes only Lattice and the two keyword columns of a single row, leaving
        /// TranscribeResult and the analysis figures as they are.
        /// </summary>
        private static string SQL_UPDATE_INDEX_LATTICE =
            "UPDATE t_Index SET " +
            " Lattice = @lattice, " +
            "Keywords1 = @keywords1, " +
            "Keywords2 = @keywords2 " +
            "WHERE ID = {0};";
        /// <summary>
        /// Same SET list as SQL_UPDATE_TR_INDEX_TIME; UpdateIndex(InfoIndex) uses this one when the
        /// record carries an ID of 0 or more.
        /// </summary>
        private static string SQL_UPDATE_TR_INDEX_ID =
            "UPDATE t_Index SET " +
            " TranscribeResult = @transcribeResult, " +
            "Lattice = @lattice, " +
            "Keywords1 = @keywords1, " +
            "Keywords2 = @keywords2, " +
            "WordConfidence = @wordConfidence, " +
            "OperatorPercentage = @operatorPercentage, " +
            "SpeakingSpeed = @speakingSpeed, " +
            "CoveringCount = @coveringCount, " +
            "AizuchiCount = @aizuchiCount, " +
            "NGWordsCount = @ngWordsCount, " +
            "RequiredWordsCount = @requiredWordsCount " +
            "WHERE ID = {0};";
        /// <summary>
        /// Matches on the same three-part key as SQL_SELECT_INDEX_ID, so if several rows share that
        /// key, all of them are updated.
        /// </summary>
        private static string SQL_UPDATE_TR_INDEX_TIME =
            "UPDATE t_Index SET " +
            " TranscribeResult = @transcribeResult, " +
            "Lattice = @lattice, " +
            "Keywords1 = @keywords1, " +
            "Keywords2 = @keywords2, " +
            "WordConfidence = @wordConfidence, " +
            "OperatorPercentage = @operatorPercentage, " +
            "SpeakingSpeed = @speakingSpeed, " +
            "CoveringCount = @coveringCount, " +
            "AizuchiCount = @aizuchiCount, " +
            "NGWordsCount = @ngWordsCount, " +
            "RequiredWordsCount = @requiredWordsCount " +
            "WHERE RecStartDateTime = {0} " +
            "AND RecStartMillisec = {1} " +
            "AND RecTime = {2};";
        /// <summary>
        /// The comparison is strict: with {0} = 100, a row starting at 99 is changed and one
        /// starting at 100 is not.
        /// </summary>
        private static string SQL_UPDATE_SAVE_PERIOD =
            "UPDATE t_Index SET " +
            " Record = @record " +
            "WHERE RecStartDateTime < {0};";

        /// <summary>
        /// Has no WHERE clause and removes every row of t_Index; DeleteIndex chooses it for any
        /// negative id.
        /// </summary>
        private static string SQL_DELETE_INDEX = "DELETE FROM t_Index;";
        private static string SQL_DELETE_INDEX_ID = "DELETE FROM t_Index WHERE ID = {0};";

        /// <summary>
        /// Accepts one or more unsigned integers separated by commas with optional spaces, for
        /// example "3, 15,42"; an empty string, "3," and "-1" do not match.
        /// </summary>
        private const string PATTERN_ID_LIST = @"^\s*\d+(\s*,\s*\d+)*\s*$";
        /// <summary>
        /// Accepts a plain identifier starting with a letter or underscore, for example "Memo";
        /// "Memo;" or "Memo = 1" do not match. It does not check that the column exists.
        /// </summary>
        private const string PATTERN_COLUMN = @"^[A-Za-z_][A-Za-z0-9_]*$";
        #endregion

        #region<Constructor and destructor>
        /// <summary>
        /// Opens nothing; ConnectionOpen must succeed before any other method can do more than
        /// return ErrorClose.
        /// </summary>
        public SQLiteDB()
        {
            _connection = null;
            _transaction = null;
        }

        /// <summary>
        /// Returns Success only after Open succeeds. On a failed Open the new connection object
        /// stays assigned but closed, so later calls get ErrorClose from CheckStatus.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ConnectionOpen(string dbFile, string password)
        {
            try
            {
                if (dbFile == null || dbFile.Length == 0) return TypeSqliteErrorCode.ErrorFileUnKnown;
                var filename = dbFile;

                // Reopening on a live instance first closes the old connection and drops any open
                // transaction reference, so uncommitted work on the old file is not carried over.
                if (_connection != null)
                {
                    ConnectionClose();
                }
                _connection = new SQLiteConnection();

                // Any non-null password, even an empty one, adds a password key; only null leaves
                // it out.
                if (password != null)
                {
                    _connection.ConnectionString = "Data Source=" + filename + ";Version=3;password=" + password;
                }
                else
                {
                    _connection.ConnectionString = "Data Source=" + filename + ";Version=3;";
                }
                _connection.Open();
            }
            catch (SQLiteException e)
            {
                WriteLog(string.Format("データベースエラー。接続失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。接続失敗。{0}", e.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Can be called repeatedly or with no connection open. Both fields end up null even when
        /// Close or Dispose throws, because the nulling sits outside the try.
        /// </summary>
        public void ConnectionClose()
        {
            if (_connection != null)
            {
                try
                {
                    // Close is skipped for an already closed connection, but Dispose still runs in
                    // both cases.
                    if (_connection.State != ConnectionState.Closed)
                    {
                        _connection.Close();
                    }
                    _connection.Dispose();
                }
                catch (Exception e)
                {
                    WriteLog(string.Format("データベースエラー。切断失敗。{0}", e.Message), true);
                }
            }
            _connection = null;
            // Only the reference is dropped here; neither Commit nor Rollback is called on the
            // transaction object.
            _transaction = null;
        }

        /// <summary>
        /// Standard dispose pattern: the work is done in Dispose(bool), and finalization is
        /// suppressed since there is nothing left for the finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so subclasses can tell the two
        /// paths apart.
        /// </summary>
        ~SQLiteDB()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the connection on both paths, whatever disposing says, and swallows any
        /// exception. It does not null _connection, so a later ConnectionClose will call Close or
        /// Dispose on the disposed object inside its own try.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                _connection?.Dispose();
            }
            catch
            {
            }
        }
        #endregion

        #region<Methods>
        /// <summary>
        /// Needs only an open connection, not an existing transaction; the new transaction is what
        /// lets the write methods pass CheckStatus(true).
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode BeginTransaction()
        {
            TypeSqliteErrorCode result;
            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    _transaction = _connection.BeginTransaction();
                }
            }
            catch (SQLiteException e)
            {
                WriteLog(string.Format("データベースエラー。トランザクション開始失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                result = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。トランザクション開始失敗。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Needs an open transaction. On success the transaction is disposed and cleared, so the
        /// next write needs a new BeginTransaction. If Commit throws, the reference is kept and the
        /// caller can still call RollbackTransaction.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode CommitTransaction()
        {
            TypeSqliteErrorCode result;
            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    _transaction.Commit();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            catch (SQLiteException e)
            {
                WriteLog(string.Format("データベースエラー。トランザクションコミット失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                result = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。トランザクションコミット失敗。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Same shape as CommitTransaction: clears the transaction only after Rollback returns, and
        /// leaves it in place when Rollback throws.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode RollbackTransaction()
        {
            TypeSqliteErrorCode result;
            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    _transaction.Rollback();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            catch (SQLiteException e)
            {
                WriteLog(string.Format("データベースエラー。トランザクションロールバック失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                result = TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。トランザクションロールバック失敗。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Does no CheckStatus of its own; callers check the connection and transaction first. The
        /// affected-row count is discarded, so an update or delete matching no rows still returns
        /// Success.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ExecuteNonQuery(SQLiteCommand command)
        {
            try
            {
                command.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                // The command is handed to WriteLog before the message, on every failure path of
                // these helpers.
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド失敗。{0}", e.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Runs the insert, then reuses the same command object with its text swapped for the
        /// row-id query; the insert parameters stay attached but the new query does not reference
        /// them.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ExecuteNonQueryInsert(SQLiteCommand command)
        {
            try
            {
                long id = -1;
                command.ExecuteNonQuery();
                command.CommandText = SQL_LAST_INSERT_ID;
                // ExecuteReader rethrows its failures, which land in this method's own catch
                // blocks and come back as codes.
                using (SQLiteDataReader reader = ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // The id read here serves only as a success check: if no row comes back it
                        // stays -1 and the method returns ErrorLastId.
                        id = reader.GetInt64(0);
                    }
                    if (id == -1)
                    {
                        return TypeSqliteErrorCode.ErrorLastId;
                    }
                }
            }
            catch (SQLiteException e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド追加失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド追加失敗。{0}", e.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Compiling the statement here lets a syntax error or unknown column surface as a code
        /// before a reader is opened.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ExecutePrepare(SQLiteCommand command)
        {
            try
            {
                command.Prepare();
            }
            catch (SQLiteException e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}", e.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Unlike the other helpers it logs and rethrows instead of returning a code, so each
        /// caller wraps it in a try and owns the returned reader, disposing it with using.
        /// </summary>
        public SQLiteDataReader ExecuteReader(SQLiteCommand command)
        {
            try
            {
                return command.ExecuteReader();
            }
            catch (SQLiteException e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                throw;
            }
            catch (Exception e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド検索失敗。{0}", e.Message), true);
                throw;
            }
        }

        /// <summary>
        /// data is set to null first, so it is null on every failure. A DBNull result becomes an
        /// empty string; a null result, meaning no row at all, makes ToString throw, which returns
        /// ErrorException.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ExecuteScalar(SQLiteCommand command, out string data)
        {
            data = null;
            try
            {
                data = command.ExecuteScalar().ToString();
            }
            catch (SQLiteException e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド関数失敗。{0}：{1}", e.Message, e.ErrorCode), true);
                return TypeSqliteErrorCode.ErrorSqlException;
            }
            catch (Exception e)
            {
                WriteLog(command);
                WriteLog(string.Format("データベースエラー。コマンド関数失敗。{0}", e.Message), true);
                return TypeSqliteErrorCode.ErrorException;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Runs any SQL text without CheckStatus or a transaction. If no connection exists,
        /// CreateCommand throws on the null reference and the outer catch returns ErrorException.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode ExecuteCommand(string cmd)
        {
            TypeSqliteErrorCode result = TypeSqliteErrorCode.Success;
            try
            {
                using (SQLiteCommand command = _connection.CreateCommand())
                {
                    command.CommandText = cmd;
                    result = ExecuteNonQuery(command);
                    // The command text is logged on both outcomes; only the error flag passed to
                    // WriteLog differs.
                    if (result == TypeSqliteErrorCode.Success)
                    {
                        WriteLog(cmd, false);
                    }
                    else
                    {
                        WriteLog(cmd, true);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。コマンド実行。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Builds the body of a JSON array into data, one object per row with comma-separated keys
        /// taken from the column names, without the enclosing square brackets. For example a row
        /// with ID 7 and Memo a"b gives {"ID":7,"Memo":"a\"b"}.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectTableJsonList(ref StringBuilder data, string table, string column, string where)
        {
            StringBuilder sql;
            int i;
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    Stopwatch stopwatch;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        sql = new StringBuilder();
                        sql.Clear();
                        // The where text is appended as given after one space, so "WHERE ID = 5"
                        // on t_Index with column "*" becomes "SELECT * FROM t_Index WHERE ID = 5".
                        sql.Append(string.Format(SQL_SELECT_TABLE, column, table));
                        if (where != null && where.Length > 0)
                        {
                            sql.Append(" ");
                            sql.Append(where);
                        }
                        command.CommandText = sql.ToString();
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            // The stopwatch starts before the reader is opened, so the limit
                            // covers query start-up as well as row building.
                            stopwatch = Stopwatch.StartNew();
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                // data is cleared only once the statement has prepared, so on a
                                // prepare failure or a closed connection the caller's earlier
                                // content stays in data.
                                data.Clear();
                                i = 0;
                                while (reader.Read())
                                {
                                    // タイムアウトチェック。
                                    stopwatch.Stop();
                                    // Elapsed time adds up across rows because the watch is
                                    // stopped only to read it and then restarted. On timeout the
                                    // rows already written stay in data and the method returns
                                    // ErrorTimeout.
                                    if (stopwatch.ElapsedMilliseconds > SELECT_JSON_TIMEOUT)
                                    {
                                        result = TypeSqliteErrorCode.ErrorTimeout;
                                        break;
                                    }
                                    stopwatch.Start();

                                    // The comma goes before every object except the first, so
                                    // there is never a trailing comma.
                                    if (i++ > 0)
                                    {
                                        data.Append(",");
                                    }
                                    data.Append("{");
                                    for (int j = 0; j < reader.FieldCount; j++)
                                    {
                                        data.Append("\"");
                                        data.Append(reader.GetName(j));
                                        data.Append("\"");

                                        data.Append(":");

                                        // The type is chosen by the column's declared type name,
                                        // not by the stored value, so a column declared with
                                        // another name falls into the quoted default branch.
                                        switch (reader.GetDataTypeName(j))
                                        {
                                            case "INTEGER":
                                            case "REAL":
                                                if (!reader.IsDBNull(j))
                                                {
                                                    // Numbers are written bare and SQL NULL as the JSON
                                                    // literal null.
                                                    data.Append(reader.GetValue(j));
                                                }
                                                else
                                                {
                                                    data.Append("null");
                                                }
                                                break;

                                            case "BLOB":
                                                if (!reader.IsDBNull(j))
                                                {
                                                    // BLOB bytes are decoded as UTF-8 and written
                                                    // without quotes, so the result is valid JSON only
                                                    // when the stored text is itself JSON.
                                                    data.Append(Encoding.UTF8.GetString((byte[])reader.GetValue(j)));
                                                }
                                                else
                                                {
                                                    data.Append("null");
                                                }
                                                break;

                                            default:
                                                // Text and other types are always quoted, so a NULL
                                                // here becomes an empty string "" rather than null.
                                                data.Append("\"");
                                                if (!reader.IsDBNull(j))
                                                {
                                                    // JSON作成時のリプレース。
                                                    data.Append(Regex.Replace(reader.GetValue(j).ToString().Replace("\\", "\\\\").Replace("\n", "\\n").Replace("'", "\'").Replace("\"", "\\\"").Replace("\t", "　"), "[\\u0000-\\u001f]", m => "\\u" + ((int)m.Value[0]).ToString("x4")));
                                                }
                                                data.Append("\"");
                                                break;
                                        }

                                        // A comma separates fields within an object but none
                                        // follows the last field.
                                        if (j < reader.FieldCount - 1)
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
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。テーブル検索。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Runs COUNT for one record state. On a query failure, count is set to 0 while the error
        /// code is still returned; when CheckStatus fails, count is left untouched.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndexCount(Info.InfoIndex.TypeRecord record, ref long count)
        {
            TypeSqliteErrorCode result;
            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    string value;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_COUNT, (long)record);
                        result = ExecuteScalar(command, out value);
                        if (result == TypeSqliteErrorCode.Success && value != null && value.Length > 0)
                        {
                            // TryParse sets count to 0 if the text is not a whole number, and the
                            // result still reports Success.
                            long.TryParse(value, out count);
                        }
                        else
                        {
                            count = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(インデックス件数)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// For a state with no rows, SUM returns NULL, the scalar text is empty and fileSize
        /// becomes 0 with a Success result.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndexFileSize(Info.InfoIndex.TypeRecord record, ref long fileSize)
        {
            TypeSqliteErrorCode result;
            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    string value;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_FILE_SIZE, (long)record);
                        result = ExecuteScalar(command, out value);
                        if (result == TypeSqliteErrorCode.Success && value != null && value.Length > 0)
                        {
                            long.TryParse(value, out fileSize);
                        }
                        else
                        {
                            fileSize = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(ファイルサイズ)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Looks the row up by index.Id and fills the other fields in place. If no row matches,
        /// index is left as it was and the result is still Success.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref Info.InfoIndex index)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX, index.Id);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                if (reader.Read())
                                {
                                    index.RecStartDateTime = reader.GetInt64(0);
                                    index.RecStartMillisec = reader.GetInt64(1);
                                    index.RecEndDateTime = reader.GetInt64(2);
                                    index.RecEndMillisec = reader.GetInt64(3);
                                    index.RecTime = reader.GetInt64(4);
                                    // Text columns are read with GetString, so a NULL in any of
                                    // them ends in the catch as ErrorException; Lattice is the
                                    // only column checked for NULL first.
                                    index.DeviceId = reader.GetString(5);
                                    index.DeviceName = reader.GetString(6);
                                    index.CustomerId = reader.GetString(7);
                                    index.CustomerName = reader.GetString(8);
                                    index.OperatorId = reader.GetString(9);
                                    index.OperatorName = reader.GetString(10);
                                    index.LoginName = reader.GetString(11);
                                    index.FullName = reader.GetString(12);
                                    index.PlayFlag = (Info.InfoIndex.TypePlayFlag)reader.GetInt64(13);
                                    index.CallReason = (Info.InfoIndex.TypeCallReason)reader.GetInt64(14);
                                    index.RecordingMethod = (Info.InfoIndex.TypeRecordingMethod)reader.GetInt64(15);
                                    index.FileSplit = (Info.InfoIndex.TypeFileSplit)reader.GetInt64(16);
                                    index.Record = (Info.InfoIndex.TypeRecord)reader.GetInt64(17);
                                    index.Server = (Info.InfoIndex.TypeServer)reader.GetInt64(18);
                                    index.Memo = reader.GetString(19);
                                    // Collapses doubled backslashes in the stored name, for
                                    // example C:\\rec\\a.wav becomes C:\rec\a.wav.
                                    index.FileName = reader.GetString(20).Replace("\\\\", "\\");
                                    index.FileSize = reader.GetInt64(21);
                                    index.TranscribeResult = (Info.InfoIndex.TypeTranscribeResult)reader.GetInt64(22);
                                    // Lattice is expected as a BLOB and is decoded as UTF-8 text;
                                    // a NULL column gives a null Lattice.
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
                                    // These figures go through their string form, so a value
                                    // stored as INTEGER or REAL both parse.
                                    index.Analysis.WordConfidence = float.Parse(reader.GetValue(26).ToString());
                                    index.Analysis.OperatorPercentage = float.Parse(reader.GetValue(27).ToString());
                                    index.Analysis.SpeakingSpeed = float.Parse(reader.GetValue(28).ToString());
                                    index.Analysis.CoveringCount = float.Parse(reader.GetValue(29).ToString());
                                    index.Analysis.AizuchiCount = float.Parse(reader.GetValue(30).ToString());
                                    index.Analysis.NGWordsCount = reader.GetInt64(31);
                                    index.Analysis.RequiredWordsCount = reader.GetInt64(32);
                                    index.Address = reader.GetString(33);
                                    index.PartyAddress = reader.GetString(34);
                                    index.CallingCalled = (Info.InfoIndex.TypeCallingCalled)reader.GetInt64(35);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Finds the ID of the row matching the start time, milliseconds and RecTime of index. With
        /// no match, id keeps its incoming value; with several matches, the first row read wins.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref long id, Info.InfoIndex index)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_ID, index.RecStartDateTime, index.RecStartMillisec, index.RecTime);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                if (reader.Read())
                                {
                                    id = reader.GetInt64(0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Appends every row whose start time lies between start and end, inclusive, to listIndex
        /// without clearing it first; rows parsed before a failure stay in the list.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref List<Info.InfoIndex> listIndex, long start, long end)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    Info.InfoIndex index;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_RANGE, start, end);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    // A new object per row is needed because each one is added to
                                    // the list; reusing one instance would make every entry the
                                    // same object.
                                    index = new Info.InfoIndex();
                                    index.Id = reader.GetInt64(0);
                                    index.RecStartDateTime = reader.GetInt64(1);
                                    index.RecStartMillisec = reader.GetInt64(2);
                                    index.RecEndDateTime = reader.GetInt64(3);
                                    index.RecEndMillisec = reader.GetInt64(4);
                                    index.RecTime = reader.GetInt64(5);
                                    index.DeviceId = reader.GetString(6);
                                    index.DeviceName = reader.GetString(7);
                                    index.CustomerId = reader.GetString(8);
                                    index.CustomerName = reader.GetString(9);
                                    index.OperatorId = reader.GetString(10);
                                    index.OperatorName = reader.GetString(11);
                                    index.LoginName = reader.GetString(12);
                                    index.FullName = reader.GetString(13);
                                    index.PlayFlag = (Info.InfoIndex.TypePlayFlag)reader.GetInt64(14);
                                    index.CallReason = (Info.InfoIndex.TypeCallReason)reader.GetInt64(15);
                                    index.RecordingMethod = (Info.InfoIndex.TypeRecordingMethod)reader.GetInt64(16);
                                    index.FileSplit = (Info.InfoIndex.TypeFileSplit)reader.GetInt64(17);
                                    index.Record = (Info.InfoIndex.TypeRecord)reader.GetInt64(18);
                                    index.Server = (Info.InfoIndex.TypeServer)reader.GetInt64(19);
                                    index.Memo = reader.GetString(20);
                                    index.FileName = reader.GetString(21).Replace("\\\\", "\\");
                                    index.FileSize = reader.GetInt64(22);
                                    index.TranscribeResult = (Info.InfoIndex.TypeTranscribeResult)reader.GetInt64(23);
                                    // These ordinals are the range query's, shifted because
                                    // Lattice and the keyword columns are not selected here.
                                    index.Analysis.WordConfidence = float.Parse(reader.GetValue(24).ToString());
                                    index.Analysis.OperatorPercentage = float.Parse(reader.GetValue(25).ToString());
                                    index.Analysis.SpeakingSpeed = float.Parse(reader.GetValue(26).ToString());
                                    index.Analysis.CoveringCount = float.Parse(reader.GetValue(27).ToString());
                                    index.Analysis.AizuchiCount = float.Parse(reader.GetValue(28).ToString());
                                    index.Analysis.NGWordsCount = reader.GetInt64(29);
                                    index.Analysis.RequiredWordsCount = reader.GetInt64(30);
                                    index.Address = reader.GetString(31);
                                    index.PartyAddress = reader.GetString(32);
                                    index.CallingCalled = (Info.InfoIndex.TypeCallingCalled)reader.GetInt64(33);

                                    listIndex.Add(index);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(日時)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Appends up to limit IDs of rows with Record 1 or more, oldest first. The list is not
        /// cleared, so repeated calls add to earlier results.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref List<long> list, long limit)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_COUNT_ID, 1, limit);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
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
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(超過件数)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Fills id-to-file-name pairs for the oldest max rows. Dictionary.Add throws on a key that
        /// is already present, so calling this twice on the same dictionary without clearing it
        /// fails on the first repeated id with ErrorException, keeping the entries added before.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref Dictionary<long, string> list, int max)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_LIST, max);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    list.Add(reader.GetInt64(0), reader.GetString(1).Replace("\\\\", "\\"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(容量)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Collects every row in the given Record state, keyed by ID with the backslash-collapsed
        /// file name; the same duplicate-key rule as the overload above applies.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode SelectIndex(ref Dictionary<long, string> list, Info.InfoIndex.TypeRecord record)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(false)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_SELECT_INDEX_DELETE_RECORD, (long)record);
                        result = ExecutePrepare(command);
                        if (result == TypeSqliteErrorCode.Success)
                        {
                            using (SQLiteDataReader reader = ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    list.Add(reader.GetInt64(0), reader.GetString(1).Replace("\\\\", "\\"));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index検索(削除対象)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Needs an open transaction. Each value is bound as a named parameter, and the new row's
        /// ID is checked but not handed back; look it up with SelectIndex(ref id, index) if needed.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode InsertIndex(Info.InfoIndex index)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    long temp;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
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
                        // Enum values are cast to long through temp so they are bound and stored
                        // as SQLite integers, matching the GetInt64 reads in SelectIndex.
                        temp = (long)index.PlayFlag;
                        command.Parameters.Add(new SQLiteParameter("@playFlag", temp));
                        temp = (long)index.CallReason;
                        command.Parameters.Add(new SQLiteParameter("@callReason", temp));
                        temp = (long)index.RecordingMethod;
                        command.Parameters.Add(new SQLiteParameter("@recordingMethod", temp));
                        temp = (long)index.FileSplit;
                        command.Parameters.Add(new SQLiteParameter("@fileSplit", temp));
                        temp = (long)index.Record;
                        command.Parameters.Add(new SQLiteParameter("@record", temp));
                        temp = (long)index.Server;
                        command.Parameters.Add(new SQLiteParameter("@server", temp));
                        command.Parameters.Add(new SQLiteParameter("@memo", index.Memo));
                        command.Parameters.Add(new SQLiteParameter("@fileName", index.FileName));
                        command.Parameters.Add(new SQLiteParameter("@fileSize", index.FileSize));
                        temp = (long)index.TranscribeResult;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", temp));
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
                        temp = (long)index.CallingCalled;
                        command.Parameters.Add(new SQLiteParameter("@callingCalled", temp));
                        command.CommandType = CommandType.Text;
                        command.CommandText = SQL_INSERT_INDEX;
                        // Goes through ExecuteNonQueryInsert rather than ExecuteNonQuery so that a
                        // missing row id is reported as ErrorLastId.
                        result = ExecuteNonQueryInsert(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index追加。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        public SQLiteDB.TypeSqliteErrorCode UpdateIndex(string id, string column, object value)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    if (id == null || column == null || !Regex.IsMatch(id, PATTERN_ID_LIST) || !Regex.IsMatch(column, PATTERN_COLUMN))
                    {
                        WriteLog("データベースエラー。t_Index更新。不正なパラメータ。", true);
                        // This return leaves from inside the try, so the catch does not run and
                        // the code stays ErrorData.
                        return TypeSqliteErrorCode.ErrorData;
                    }
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX, column, id);
                        command.Parameters.Add(new SQLiteParameter("@value", value));
                        // A column name that passes the pattern but does not exist fails in SQLite
                        // and comes back as ErrorSqlException.
                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// For every id in the list, writes the value 1 into TranscribeResult and clears Lattice
        /// and both keyword columns in the same statement.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode UpdateIndex(string id)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    if (id == null || !Regex.IsMatch(id, PATTERN_ID_LIST))
                    {
                        WriteLog("データベースエラー。t_Index更新(音声認識要求)。不正なパラメータ。", true);
                        return TypeSqliteErrorCode.ErrorData;
                    }
                    long temp;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX_TRANSCRIBE, id);
                        temp = 1;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", temp));

                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識要求)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Writes lattice and keywords to one row by ID. No row is checked to exist, so an unknown
        /// id still returns Success with nothing changed.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode UpdateIndex(long id, object lattice, string keywords1, string keywords2)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_INDEX_LATTICE, id);
                        command.Parameters.Add(new SQLiteParameter("@lattice", lattice));
                        command.Parameters.Add(new SQLiteParameter("@keywords1", keywords1));
                        command.Parameters.Add(new SQLiteParameter("@keywords2", keywords2));

                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識テキスト)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Writes the transcription fields of index to the database. A non-negative Id selects the
        /// row by ID; a negative Id falls back to the start time, milliseconds and RecTime key,
        /// which updates every row sharing that key.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode UpdateIndex(Info.InfoIndex index)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    long temp;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (index.Id >= 0)
                        {
                            command.CommandText = string.Format(SQL_UPDATE_TR_INDEX_ID, index.Id);
                        }
                        else
                        {
                            command.CommandText = string.Format(SQL_UPDATE_TR_INDEX_TIME, index.RecStartDateTime, index.RecStartMillisec, index.RecTime);
                        }
                        temp = (long)index.TranscribeResult;
                        command.Parameters.Add(new SQLiteParameter("@transcribeResult", temp));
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

                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(音声認識結果)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Sets Record to -1 on every row that started strictly before time; rows starting exactly
        /// at time are left as they are.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode UpdateIndex(long time)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    long temp;
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = string.Format(SQL_UPDATE_SAVE_PERIOD, time);
                        temp = -1;
                        command.Parameters.Add(new SQLiteParameter("@record", temp));

                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index更新(保存期間)。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// A negative id, for example -1, removes every row of t_Index; zero or more removes only
        /// the row with that ID.
        /// </summary>
        public SQLiteDB.TypeSqliteErrorCode DeleteIndex(long id)
        {
            TypeSqliteErrorCode result;

            try
            {
                if ((result = CheckStatus(true)) == TypeSqliteErrorCode.Success)
                {
                    using (SQLiteCommand command = _connection.CreateCommand())
                    {
                        if (id < 0)
                        {
                            command.CommandText = SQL_DELETE_INDEX;
                        }
                        else
                        {
                            command.CommandText = string.Format(SQL_DELETE_INDEX_ID, id);
                        }
                        result = ExecuteNonQuery(command);
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。t_Index削除。{0}", e.Message), true);
                result = TypeSqliteErrorCode.ErrorException;
            }

            return result;
        }

        /// <summary>
        /// Checks the connection first, so a closed connection always reports ErrorClose even when
        /// a transaction is also required. Pass true from write methods and false from reads; each
        /// failure is logged here as well.
        /// </summary>
        private TypeSqliteErrorCode CheckStatus(bool transaction)
        {
            if (_connection == null || _connection.State == ConnectionState.Closed)
            {
                WriteLog("データベースエラー。データベースクローズ。", true);
                return TypeSqliteErrorCode.ErrorClose;
            }
            else if (transaction == true && _transaction == null)
            {
                WriteLog("データベースエラー。トランザクション終了。", true);
                return TypeSqliteErrorCode.ErrorCloseTransaction;
            }

            return TypeSqliteErrorCode.Success;
        }

        /// <summary>
        /// Compares case-insensitively, so "T_INDEX" maps to the index file; t_User,
        /// t_VersionSetting and any unknown name map to the settings file. A null table throws from
        /// ToLower, since nothing here catches it.
        /// </summary>
        public string GetDatabaseName(string table)
        {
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
        /// path is a manifest resource name inside the running assembly, not a file path. Returns
        /// the resource text read as UTF-8, or null when no such resource exists or reading fails.
        /// </summary>
        public string LoadSqlFile(string path)
        {
            string data = null;

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                if (assembly.GetManifestResourceInfo(path) != null)
                {
                    using (Stream stream = assembly.GetManifestResourceStream(path))
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            data = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(string.Format("データベースエラー。埋め込みリソース取得失敗。{0}", e.Message), true);
                data = null;
            }

            return data;
        }
        #endregion

        #region<Control>
        /// <summary>
        /// Creates a new Sys.Function for each message and passes the text, an empty string and the
        /// error flag to WriterDebugLog with the file name "Log.txt".
        /// </summary>
        public void WriteLog(string msg, bool error)
        {
            var func = new Sys.Function();
            func.WriterDebugLog("Log.txt", msg, string.Empty, error);
        }

        /// <summary>
        /// Called with the failing command on each failure path of the Execute helpers, just before
        /// the message itself is logged.
        /// </summary>
        public void WriteLog(SQLiteCommand command)
        {
        }
        #endregion
    }
}
