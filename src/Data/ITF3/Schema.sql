-- Run on every database. TransactionMessage: Outbound 1 to the agent; Status 0 None, 1 Delivered, 2 Failed.
CREATE TABLE Agent (AgentCode TEXT PRIMARY KEY, Password TEXT, RunAutoUpdate INTEGER DEFAULT 0, RunState INTEGER DEFAULT 0,
	AgentVersion TEXT, MachineName TEXT, OperatingSystemName TEXT, MachineWordByteWidth INTEGER, LastCheckIn DATETIME);
CREATE TABLE Process (Id INTEGER PRIMARY KEY, ClientId INTEGER, AgentCode TEXT, Name TEXT,
	Status INTEGER DEFAULT 0, Type INTEGER DEFAULT 0, LogMode INTEGER DEFAULT 0);
CREATE TABLE ProcessParameter (ProcessId INTEGER, Name TEXT, Value TEXT);
CREATE TABLE TransactionMessage (Id INTEGER PRIMARY KEY, ProcessId INTEGER, ClientId INTEGER, FileName TEXT,
	FileType INTEGER DEFAULT 0, FileDate DATETIME, Contents BLOB, Outbound INTEGER, Status INTEGER DEFAULT 0, Outcome TEXT);
CREATE TABLE AgentLog (AgentCode TEXT, MessageTime DATETIME, Message TEXT);
CREATE TABLE ProcessLog (AgentCode TEXT, ProcessId INTEGER, ClientId INTEGER, Environment TEXT, MessageTime DATETIME, Message TEXT);
