-- Schema of the audio server's database (database.mdb in DatabaseLocation), with the first
-- operator account. Columns stand in the order that BazaPodataka's readers use.
CREATE TABLE Songs (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Artist TEXT,
    Name TEXT,
    Location TEXT,
    Duration INTEGER,
    Modified TEXT
);
CREATE TABLE Users (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    UserName TEXT,
    Password TEXT,
    AccessLevel INTEGER,
    Modified TEXT
);
INSERT INTO Users (UserName, Password, AccessLevel, Modified) VALUES ('admin', 'admin', 1, '2026-01-01 00:00:00');
