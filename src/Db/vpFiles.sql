-- vpFiles.db3: the instruments met and the casts stored on this computer. sqlite-net
-- stores DateTime as ticks, so Created is an integer.
CREATE TABLE KnownInstruments (
    InstID INTEGER PRIMARY KEY AUTOINCREMENT,
    SerialNo TEXT NOT NULL,
    InstName TEXT,
    InstFamily INTEGER,
    InstCode TEXT,
    NickName TEXT
);
CREATE TABLE BTDetails (
    InstID INTEGER NOT NULL,
    AdvertisedDeviceName TEXT,
    AdvertisedManuCompID TEXT,
    AdvertisedService TEXT
);
CREATE TABLE DownloadedFiles (
    Created INTEGER NOT NULL,
    Device INTEGER NOT NULL,
    Latitude REAL,
    Longitude REAL,
    FileName TEXT,
    SiteInfo TEXT,
    SiteInfoUnicode TEXT,
    Thumbnail BLOB,
    ExtrasID1 INTEGER,
    ExtrasID2 INTEGER,
    ExtrasID3 INTEGER,
    ExtrasVal1 TEXT,
    ExtrasVal2 TEXT,
    ExtrasVal3 TEXT
);
