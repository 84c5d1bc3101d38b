-- A small old-format client database (the tables the migration reads first), for the tests and the README's start command.
CREATE TABLE Setting (Name TEXT PRIMARY KEY, Value TEXT);
INSERT INTO Setting (Name, Value) VALUES ('DatabaseSettings', '{"UserName":"anna","IsMultiUser":false,"Schema":"v3"}');
INSERT INTO Setting (Name, Value) VALUES ('LastStopwatchTag', '{"Tags":["Project A","Design"],"Notes":"Mockups"}');

CREATE TABLE [Group] (GroupId INTEGER PRIMARY KEY, GroupKey TEXT, IsUser INTEGER, IsEnabled INTEGER, IsDirectory INTEGER, CreatedTime TEXT,
  LastMutationId INTEGER, LastActivityTime TEXT, FirstActivityTime TEXT, MinRarsId INTEGER, MaxRarsId INTEGER, SearchKey INTEGER,
  LastSummaryScanTime TEXT, LastSchemaChangeTime TEXT, IsDeleted INTEGER, DeleteCallerName TEXT, DeleteCallerIpAddress TEXT, DeleteTime TEXT);
INSERT INTO [Group] (GroupId, GroupKey, LastMutationId) VALUES (1, 'Work', 1);

CREATE TABLE Timeline (TimelineId INTEGER PRIMARY KEY, TimelineHash BLOB, LastMutationId INTEGER, TimelineKey TEXT, TimelineName TEXT,
  TimelineDescription TEXT, GroupId INTEGER, LastFolderId INTEGER, IsDefault INTEGER, ExportMetadata INTEGER, ExcludeFromExports INTEGER,
  IsReadOnly INTEGER, IsReadOnlyChangable INTEGER, LatestActivityUpdateTime TEXT, IsDemo INTEGER, TimelineType INTEGER, IsShared INTEGER,
  SharedCode TEXT, UseSharedPassword INTEGER, SharedPassword TEXT, IsDeleted INTEGER, DeleteCallerName TEXT, DeleteCallerIpAddress TEXT,
  TimelineDeleteTime TEXT);
INSERT INTO Timeline (TimelineId, TimelineHash, LastMutationId, TimelineName, TimelineDescription, GroupId, IsDefault, LatestActivityUpdateTime, IsDeleted)
VALUES (1, X'0102', 7, 'Computer usage', 'Computer on and off', 1, 1, '2026-12-17T18:00:00+01:00', 0);
INSERT INTO Timeline (TimelineId, TimelineHash, LastMutationId, TimelineName, TimelineDescription, IsDefault, IsDeleted)
VALUES (2, X'0304', 3, 'Documents', '', 0, 0);

CREATE TABLE Folder (FolderId INTEGER PRIMARY KEY, TimelineId INTEGER, FolderKey TEXT, CreatedTime TEXT, FolderPath TEXT, FolderSourceFileId INTEGER,
  ExportFilePath TEXT, ModificationTime TEXT, ModificationTimeTicks INTEGER, ResumeTime TEXT, FolderScanTime TEXT, LastOpenStartTime TEXT,
  LastOpenEndTime TEXT, LastModificationTime TEXT, TimelineHash BLOB, LastMutationId INTEGER, IsDeleted INTEGER, DeleteCallerName TEXT,
  DeleteCallerIpAddress TEXT, TimelineDeleteTime TEXT, ImportedDuringMigration INTEGER);
