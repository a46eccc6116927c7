-- vpIniFileDB.db3: the program's settings, a text value for each key.
CREATE TABLE iniSettings (
    TheKey TEXT NOT NULL,
    TheValue TEXT
);
