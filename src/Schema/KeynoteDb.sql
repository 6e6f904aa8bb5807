-- Keynote database: keynote groups, keynotes and key sort masks. Jet type names; text compares
-- without regard to case, as in Jet. Make a database with: sqlite3 Keynotes.db < KeynoteDb.sql
CREATE TABLE [Fingerprint] ([ID] LONG, [GUID] VARCHAR(255) COLLATE NOCASE, [DisplayName] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [Groups] ([ID] LONG, [Parent] LONG, [Group] VARCHAR(255) COLLATE NOCASE, [Description] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [Keynotes] ([ID] LONG, [Parent Group] LONG, [Key] VARCHAR(255) COLLATE NOCASE, [Note] LONGTEXT COLLATE NOCASE);
CREATE TABLE [KEYSORTMASK] ([ID] LONG, [KEYSORTMASK] VARCHAR(50) COLLATE NOCASE);

-- The root group is its own parent.
INSERT INTO [Groups] ([ID], [Parent], [Group], [Description]) VALUES (0, 0, '', ' ');
-- Fingerprint row 1 holds the database's GUID, a new one for each database.
WITH [Random] ([Hex]) AS (SELECT hex(randomblob(16)))
INSERT INTO [Fingerprint] ([ID], [GUID], [DisplayName])
    SELECT 1, '{' || substr([Hex], 1, 8) || '-' || substr([Hex], 9, 4) || '-' || substr([Hex], 13, 4) || '-'
        || substr([Hex], 17, 4) || '-' || substr([Hex], 21, 12) || '}', 'Keynotes' FROM [Random];
