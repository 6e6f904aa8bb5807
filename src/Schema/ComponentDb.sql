-- Detail-component database: component groups, components (one size table each, made by the
-- library) and lookup tables. Jet type names; text compares without regard to case, as in Jet;
-- YESNO is never NULL, as in Jet. Make a database with: sqlite3 Components.db < ComponentDb.sql
CREATE TABLE [Fingerprint] ([ID] LONG, [GUID] VARCHAR(255) COLLATE NOCASE, [DisplayName] VARCHAR(255) COLLATE NOCASE,
    [URL] VARCHAR(255) COLLATE NOCASE, [Version] VARCHAR(128) COLLATE NOCASE);
CREATE TABLE [Components] ([ID] LONG, [Group] LONG, [Name] VARCHAR(255) COLLATE NOCASE,
    [Description] LONGTEXT COLLATE NOCASE, [Author] VARCHAR(255) COLLATE NOCASE, [URL] VARCHAR(255) COLLATE NOCASE,
    [DateCreated] DATETIME, [DateModified] DATETIME, [TableName] VARCHAR(255) COLLATE NOCASE,
    [Keynote] VARCHAR(255) COLLATE NOCASE, [SubComponentKey] VARCHAR(255) COLLATE NOCASE,
    [RecipeSpec] VARCHAR(255) COLLATE NOCASE, [SearchKey] VARCHAR(255) COLLATE NOCASE, [Units] LONG,
    [Picture] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [Groups] ([ID] LONG, [Parent] LONG, [Group] VARCHAR(255) COLLATE NOCASE, [PathKey] VARCHAR(255) COLLATE NOCASE,
    [SearchKey] VARCHAR(255) COLLATE NOCASE, [Picture] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [Units] ([ID] LONG, [LookupName] VARCHAR(255) COLLATE NOCASE, [DisplayName] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [DirKeys] ([Key] VARCHAR(255) COLLATE NOCASE, [Value] VARCHAR(255) COLLATE NOCASE);
CREATE TABLE [ColumnDisplay] ([ID] LONG, [TableID] LONG, [GlobalName] VARCHAR(255) COLLATE NOCASE,
    [LocalName] VARCHAR(255) COLLATE NOCASE, [Hidden] YESNO NOT NULL DEFAULT 0, [MODIFIED] YESNO NOT NULL DEFAULT 0);
CREATE TABLE [Hatches] ([ID] LONG, [Alias] VARCHAR(255) COLLATE NOCASE, [Hatch] VARCHAR(255) COLLATE NOCASE,
    [I_scale] DOUBLE, [M_scale] DOUBLE, [Angle] DOUBLE);
CREATE TABLE [GaugeSheetMetal] ([GAUGE] VARCHAR(255) COLLATE NOCASE, [THICKNESS] DOUBLE);

-- Fingerprint row 1 holds the database's GUID, a new one for each database.
WITH [Random] ([Hex]) AS (SELECT hex(randomblob(16)))
INSERT INTO [Fingerprint] ([ID], [GUID], [DisplayName])
    SELECT 1, '{' || substr([Hex], 1, 8) || '-' || substr([Hex], 9, 4) || '-' || substr([Hex], 13, 4) || '-'
        || substr([Hex], 17, 4) || '-' || substr([Hex], 21, 12) || '}', 'Components' FROM [Random];
