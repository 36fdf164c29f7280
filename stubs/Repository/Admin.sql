-- Sample repository for the LNRASComLib stand-in: the admin database.
CREATE TABLE Repository(Name TEXT, Identity TEXT, VersionMajor INTEGER, VersionMinor INTEGER, Certificate TEXT, Domain TEXT, DomainName TEXT);
INSERT INTO Repository VALUES('Sample Repository', '6F1C2A9E-3B4D-4E5F-8A7B-1C2D3E4F5A6B', 3, 7, '', 'SAMPLE', 'sample.local');
CREATE TABLE Users(UserId INTEGER PRIMARY KEY, LoginName TEXT, Password TEXT);
INSERT INTO Users VALUES(1, 'admin', 'admin');
CREATE TABLE Cases(CaseId INTEGER PRIMARY KEY, Name TEXT);
INSERT INTO Cases VALUES(1, 'Sample Case');
