-- Schema of the template database FindAlike_Load.vdb5 at DBVersion 3.7, which CreateFindAlikeDB copies
-- to a new user's database. SQLite SQL, in the form the embedded-database stand-in (stubs/VistaDB) gives
-- the program's own SQL: IDENTITY columns are numbered by an "identity_<table>_<column>" trigger.
-- Built by FindAlike_Load.targets with the sqlite3 command.

CREATE TABLE "Configuration" ("Name" NVarChar(255) NOT NULL, "Value" NVarChar, "Network" Bit NOT NULL DEFAULT 0, CONSTRAINT "PK_Configuration" PRIMARY KEY ("Name"));
INSERT INTO "Configuration" ("Name", "Value", "Network") VALUES ('DBVersion', '3.7', 0);

CREATE TABLE "LicenseTypes" ("ID" Int NOT NULL, "License" NVarChar(255) NOT NULL, CONSTRAINT "PK_LicenseTypes" PRIMARY KEY ("ID"));
INSERT INTO "LicenseTypes" ("ID", "License") VALUES (0, 'Command Line'), (2, 'Desktop Demo'), (7, 'Workgroup Master'), (8, 'Cloud');
CREATE TABLE "Licenses" ("ID" Int, "Program" NVarChar NULL);

CREATE TABLE "UserLog" ("ID" Int, "UserName" NVarChar(255) NOT NULL, "ActionDate" DateTime, "TagPath" NVarChar, "TagString" NVarChar,
  "TagAction" NVarChar NULL, "FileOpened" NVarChar, "Keywords" NVarChar NULL, "Application" NVarChar NULL, "FileSize" Float NULL,
  CONSTRAINT "PK_ID" PRIMARY KEY ("ID"));
CREATE TRIGGER "identity_UserLog_ID" AFTER INSERT ON "UserLog" WHEN NEW."ID" IS NULL BEGIN UPDATE "UserLog" SET "ID" = COALESCE((SELECT MAX("ID") FROM "UserLog") + 1, 1) WHERE rowid = NEW.rowid; END;

CREATE TABLE "Errors" ("ID" Int, "FileID" Int, "RunID" Int, "UserName" NVarChar(255), "ErrorDate" DateTime, "ErrorEvent" NVarChar,
  "ErrorText" NVarChar, "ErrorType" NVarChar(50), "ExceptionMessage" NVarChar, "InnerException" NVarChar, "StackTrace" NVarChar, "IndexID" Int,
  "ErrFile" NVarChar NULL, "ErrFolder" NVarChar NULL, "Application" NVarChar NULL, CONSTRAINT "PK_Errors" PRIMARY KEY ("ID"));
CREATE TRIGGER "identity_Errors_ID" AFTER INSERT ON "Errors" WHEN NEW."ID" IS NULL BEGIN UPDATE "Errors" SET "ID" = COALESCE((SELECT MAX("ID") FROM "Errors") + 1, 1) WHERE rowid = NEW.rowid; END;

CREATE TABLE "Folders" ("FolderID" Int, "FolderName" NVarChar(500), CONSTRAINT "PK_Folders" PRIMARY KEY ("FolderID"));
CREATE TRIGGER "identity_Folders_FolderID" AFTER INSERT ON "Folders" WHEN NEW."FolderID" IS NULL BEGIN UPDATE "Folders" SET "FolderID" = COALESCE((SELECT MAX("FolderID") FROM "Folders") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "Files" ("ID" Int, "IndexID" Int, "FolderID" Int, "Name" NVarChar(500), "Ext" NVarChar(50), "Modified" DateTime, "OLEWordCount" Int,
  "Keywords" NVarChar, "Autosummary" NVarChar, "VectorWordCount" Int, "GatherTime" DateTime, "FullPath" NVarChar, "DateProcessed" DateTime,
  "TextContent" NVarChar, "KeywordsText" NVarChar, "OutlookEntryID" NVarChar(500), "Tags" NVarChar, "RunID" Int, "AUTHOR" NVARCHAR(500) NULL,
  "LASTEDITEDBY" NVARCHAR(500) NULL, "TextExtractDuration" FLOAT NULL);
CREATE TRIGGER "identity_Files_ID" AFTER INSERT ON "Files" WHEN NEW."ID" IS NULL BEGIN UPDATE "Files" SET "ID" = COALESCE((SELECT MAX("ID") FROM "Files") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE INDEX IX_Files_Modified ON Files (Modified Desc);
CREATE INDEX GatherTime_Index ON Files (GatherTime Desc);
CREATE INDEX IX_Files_GatherTime_Modified ON Files (GatherTime Desc, Modified Desc);
CREATE UNIQUE INDEX IX_Files_Desc On Files("ID" Desc);
CREATE TABLE "FileKeywords" ("IndexID" Int, "ID" Int, "Seq" Int, "Keyword" NVarChar(500));
CREATE TABLE "SearchSynonyms" ("ID" Int, "Keyword" NVarChar(500), "Synonym" NVarChar(500));
CREATE TABLE "RunLog" ("ID" Int, "EDRMSCopied" INT NULL, "EDRMSCopyRate" INT NULL);
CREATE TRIGGER "identity_RunLog_ID" AFTER INSERT ON "RunLog" WHEN NEW."ID" IS NULL BEGIN UPDATE "RunLog" SET "ID" = COALESCE((SELECT MAX("ID") FROM "RunLog") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "SourceIndexes" ("ID" INT, "Index" NVARCHAR(255) NOT NULL, "Use" BIT NOT NULL, "UseSearchIndex" Bit NOT NULL DEFAULT 1,
  "EDRMSCopied" INT NULL, "EDRMSCopyRate" INT NULL, CONSTRAINT PK_SourceIndexes PRIMARY KEY ("Index"));
CREATE TRIGGER "identity_SourceIndexes_ID" AFTER INSERT ON "SourceIndexes" WHEN NEW."ID" IS NULL BEGIN UPDATE "SourceIndexes" SET "ID" = COALESCE((SELECT MAX("ID") FROM "SourceIndexes") + 1, 1) WHERE rowid = NEW.rowid; END;

CREATE VIEW "vwFiles" AS SELECT Files.ID, Folders.FolderName, Files.Name, Files.Ext, Files.Modified, Files.OLEWordCount, Files.Keywords, Files.Autosummary,
  Files.VectorWordCount, Files.GatherTime, Files.FullPath, Files.DateProcessed, Files.TextContent, Files.KeywordsText, Files.OutlookEntryID, Files.Tags,
  Files.RunID, Files.Author, Files.LastEditedBy FROM Files INNER JOIN Folders ON Files.FolderID = Folders.FolderID ORDER BY Files.GatherTime DESC, Files.Modified DESC;
CREATE VIEW vwFiles2 As SELECT Files.ID, Folders.FolderName, Files.Name, Files.Ext, Files.Modified, Files.OLEWordCount, Files.Keywords, Files.Autosummary,
  Files.VectorWordCount, Files.GatherTime, Files.FullPath, Files.DateProcessed, Files.TextContent, Files.KeywordsText, Files.OutlookEntryID, Files.Tags,
  Files.RunID, Files.Author, Files.LastEditedBy FROM Files INNER JOIN Folders ON Files.FolderID = Folders.FolderID ORDER BY Files.ID DESC, Files.Modified DESC LIMIT 100000;
CREATE VIEW "vwErrors" AS SELECT Errors.ID, Errors.ErrorDate, Errors.UserName, Files.Name, Folders.FolderName, Errors.ErrorText, Errors.ErrorEvent,
  Errors.ErrorType, Errors.ExceptionMessage, 'Details..' AS StackTrace, Files.OutlookEntryID, Files.Ext, Errors.RunID FROM Errors Left JOIN Files
  ON Files.ID = Errors.FileID Left Join Folders On Files.FolderID = Folders.FolderID ORDER BY Errors.ID DESC LIMIT 100000;

CREATE TABLE "Stopwords" ("Stopword" NVarChar(255) NOT NULL, CONSTRAINT "PK_Stopwords" PRIMARY KEY ("Stopword"));
CREATE TABLE "KeywordList" ("Keyword" NVarChar(255) NOT NULL, CONSTRAINT "PK_KeywordList" PRIMARY KEY ("Keyword"));
CREATE TABLE "TextRegex" ("ID" Int, "Use" Bit NOT NULL DEFAULT 1, "FIND" NVARCHAR(500), "REPLACE" NVARCHAR(500), CONSTRAINT "PK_TextRegex" PRIMARY KEY ("ID"));
CREATE TRIGGER "identity_TextRegex_ID" AFTER INSERT ON "TextRegex" WHEN NEW."ID" IS NULL BEGIN UPDATE "TextRegex" SET "ID" = COALESCE((SELECT MAX("ID") FROM "TextRegex") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "LocalShares" ("ShareName" NVarChar(500), "LocalPath" NVarChar(500), "Use" Bit NOT NULL DEFAULT 0);

CREATE TABLE "ConceptNames" ("ID" Int, "ConceptNamesDisplay" NVarChar(500) NOT NULL, "FileCount" Int DEFAULT 0, "User" NVarChar(255),
  "DateAdded" DateTime, "Description" NVarChar NULL);
CREATE TRIGGER "identity_ConceptNames_ID" AFTER INSERT ON "ConceptNames" WHEN NEW."ID" IS NULL BEGIN UPDATE "ConceptNames" SET "ID" = COALESCE((SELECT MAX("ID") FROM "ConceptNames") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "TagNames" ("ID" INT, "ConceptNamesDisplay" NVarChar(500) NOT NULL, "FileCount" INT DEFAULT 0, "User" NVarChar(255),
  "DateAdded" DateTime, "Description" NVarChar NULL, CONSTRAINT "PK_TAGNAMES" PRIMARY KEY ("ID" ASC));
CREATE TRIGGER "identity_TagNames_ID" AFTER INSERT ON "TagNames" WHEN NEW."ID" IS NULL BEGIN UPDATE "TagNames" SET "ID" = COALESCE((SELECT MAX("ID") FROM "TagNames") + 1, 1) WHERE rowid = NEW.rowid; END;

CREATE TABLE "BinaryClasses" ("Class" nvarchar(500) Not Null, "Use" bit NOT NULL DEFAULT (1), "Visible" bit NOT NULL DEFAULT (1), "Classifier" NVarChar NULL);
CREATE INDEX "IK_BinaryClasses_Class_Class" ON "BinaryClasses"("Class");
CREATE TABLE "BinaryClassifier" ("Class" nvarchar(500) Not Null, "Phrase" nvarchar(500) Not Null, "Use" bit NOT NULL DEFAULT (1), "Classifier" NVarChar NULL);
CREATE INDEX "IK_BinaryClassifier_Class" ON "BinaryClassifier"("Class");
CREATE INDEX "IK_BinaryClassifier_Phrase" ON "BinaryClassifier"("Phrase");
CREATE TABLE "MD5Path" ("MD5" nvarchar(50) Not Null, "Path" nvarchar(500) Not Null, CONSTRAINT "PK_MD5" PRIMARY KEY ("MD5"));
CREATE UNIQUE INDEX "UK_MD5Path_Path" ON "MD5Path"("Path");

CREATE TABLE "AddressComponents" ("AddressID" int NOT NULL, "Description" nchar(255) NULL, "Include" bit NOT NULL, "UseShort" bit NOT NULL DEFAULT ((0)),
  "Order" int NULL, CONSTRAINT "PK_AddressComponents" PRIMARY KEY ("AddressID" ASC));
INSERT INTO "AddressComponents" ("AddressID", "Description", "Include", "UseShort", "Order") VALUES (1, 'Level 1 (Sometimes Postcode)', 0, 0, 1),
  (2, 'Level 2 (Sometimes Country)', 1, 0, 2), (3, 'Level 3 (Sometimes State)', 1, 0, 3), (4, 'Level 4', 1, 0, 4), (5, 'Level 5', 0, 0, 5),
  (6, 'Level 6', 0, 0, 6), (7, 'Level 7', 0, 0, 7), (8, 'Level 8', 0, 0, 8), (9, 'Level 9', 0, 0, 9), (10, 'Level 10', 0, 0, 10);

CREATE TABLE "AutoRuleName" ("AutoRuleID" Int Not Null, "AutoRuleName" nvarchar(500), "AutoRuleTag" nVarChar(500) null,
  "AutoRuleOperation" int Not Null Default 0, "AutoRuleUse" bit Not Null Default 0);
CREATE UNIQUE INDEX "IK_AutoRuleNameID" ON "AutoRuleName"("AutoRuleID");
CREATE TABLE "AutoRuleSearch" ("ID" Int, "AutoRuleID" Int Not Null, "AutoRuleSearch" nvarchar(500) NULL, "AutoRuleRegex" bit Not Null Default 0);
CREATE TRIGGER "identity_AutoRuleSearch_ID" AFTER INSERT ON "AutoRuleSearch" WHEN NEW."ID" IS NULL BEGIN UPDATE "AutoRuleSearch" SET "ID" = COALESCE((SELECT MAX("ID") FROM "AutoRuleSearch") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE UNIQUE INDEX "IK_AutoSearchID" ON "AutoRuleSearch"("ID");
CREATE INDEX "IK_AutoSearchRuleID" ON "AutoRuleSearch"("AutoRuleID");

CREATE TABLE "Mail" ("MailID" Int, "MailFolder" nvarchar(500), "MailSubject" nVarChar(500) null, "OutlookEntryID" nVarChar(500) Not Null, "Date" DateTime,
  "BodyText" nVarChar(8000) NULL, "Desc" NvarChar null);
CREATE TRIGGER "identity_Mail_MailID" AFTER INSERT ON "Mail" WHEN NEW."MailID" IS NULL BEGIN UPDATE "Mail" SET "MailID" = COALESCE((SELECT MAX("MailID") FROM "Mail") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE UNIQUE INDEX "IK_MailID" ON "Mail"("MailID");
CREATE TABLE "MailTags" ("MailTagID" Int, "MailID" Int Not Null, "Tag" nvarchar(500) NULL);
CREATE TRIGGER "identity_MailTags_MailTagID" AFTER INSERT ON "MailTags" WHEN NEW."MailTagID" IS NULL BEGIN UPDATE "MailTags" SET "MailTagID" = COALESCE((SELECT MAX("MailTagID") FROM "MailTags") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE UNIQUE INDEX "IK_MailTagID" ON "MailTags"("MailTagID");
CREATE INDEX "IK_MailTagMailID" ON "MailTags"("MailID");

CREATE TABLE "URL" ("URLID" Int, "URL" NVarChar NOT NULL, "DateLoaded" DateTime NOT NULL, "Text" NVarChar NULL, "Desc" NVarChar null);
CREATE TRIGGER "identity_URL_URLID" AFTER INSERT ON "URL" WHEN NEW."URLID" IS NULL BEGIN UPDATE "URL" SET "URLID" = COALESCE((SELECT MAX("URLID") FROM "URL") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "URLTags" ("URLTagsID" Int, "URLID" Int NOT NULL, "Tag" NVarChar(512) NOT NULL);
CREATE TRIGGER "identity_URLTags_URLTagsID" AFTER INSERT ON "URLTags" WHEN NEW."URLTagsID" IS NULL BEGIN UPDATE "URLTags" SET "URLTagsID" = COALESCE((SELECT MAX("URLTagsID") FROM "URLTags") + 1, 1) WHERE rowid = NEW.rowid; END;
CREATE TABLE "PathDesc" ("PathHash" NvarChar(500) NOT NULL, "Desc" NVarChar NOT NULL);
