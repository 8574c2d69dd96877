-- Index database index_caltevex.db: the tables and columns the service's queries use
-- (Logic/Database/SQLiteDB.cs) and its version row; the build writes the database beside the exe (README).
CREATE TABLE t_VersionIndex (Major INTEGER, Minor INTEGER, Revision INTEGER, Release INTEGER);
INSERT INTO t_VersionIndex (Major, Minor, Revision, Release) VALUES (1, 0, 0, 0);

CREATE TABLE t_Index (ID INTEGER PRIMARY KEY, RecStartDateTime INTEGER, RecStartMillisec INTEGER,
  RecEndDateTime INTEGER, RecEndMillisec INTEGER, RecTime INTEGER, DeviceId TEXT, DeviceName TEXT, CustomerId TEXT,
  CustomerName TEXT, OperatorId TEXT, OperatorName TEXT, LoginName TEXT, FullName TEXT, PlayFlag INTEGER,
  CallReason INTEGER, RecordingMethod INTEGER, FileSplit INTEGER, Record INTEGER, Server INTEGER, Memo TEXT,
  FileName TEXT, FileSize INTEGER, TranscribeResult INTEGER, Lattice BLOB, Keywords1 TEXT, Keywords2 TEXT,
  WordConfidence REAL, OperatorPercentage REAL, SpeakingSpeed REAL, CoveringCount REAL, AizuchiCount REAL,
  NGWordsCount INTEGER, RequiredWordsCount INTEGER, Address TEXT, PartyAddress TEXT, CallingCalled INTEGER);
CREATE TABLE t_TranscriptionManual (ID INTEGER PRIMARY KEY, IndexID INTEGER, Priority INTEGER);
CREATE TABLE t_Notification (ID INTEGER PRIMARY KEY, NotifyTime INTEGER, NotifyType INTEGER, NotifyCode INTEGER,
  NotifyData TEXT, NotifyShow INTEGER);
