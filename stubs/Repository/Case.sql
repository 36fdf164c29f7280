-- Sample repository for the LNRASComLib stand-in: a case database.
CREATE TABLE KeyFacts(KeyFactID INTEGER PRIMARY KEY, Fact TEXT);
CREATE TABLE Annotations(AnnotID INTEGER PRIMARY KEY, File TEXT, IssueId INTEGER, Text TEXT);
CREATE TABLE Exhibits(File TEXT, Name TEXT, Page INTEGER);
