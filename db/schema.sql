-- The site's database: one table per model type (oXxx -> pal_Xxx), the views, the procedures and the seed.
-- Load with the mariadb client into an empty database: mariadb <db> < db/schema.sql

CREATE TABLE pal_User (recId INT AUTO_INCREMENT PRIMARY KEY, customerCode VARCHAR(50) NOT NULL DEFAULT '',
  email VARCHAR(200) NOT NULL DEFAULT '', password VARCHAR(200) NOT NULL DEFAULT '', name VARCHAR(100) NOT NULL DEFAULT '',
  surname VARCHAR(100) NOT NULL DEFAULT '', userType INT NOT NULL DEFAULT 0, isSetup TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE VIEW v_UserShared AS SELECT recId, TRIM(CONCAT(name, ' ', surname)) AS userDisplay FROM pal_User;
-- The app-relative pages (e.g. ~/Admin_Content.aspx) a user may open.
CREATE TABLE pal_Permission (recId INT AUTO_INCREMENT PRIMARY KEY, userId INT NOT NULL DEFAULT 0, page VARCHAR(200) NOT NULL DEFAULT '');
CREATE TABLE pal_Setup (recId INT AUTO_INCREMENT PRIMARY KEY, code VARCHAR(50) NOT NULL DEFAULT '', isWebsite TINYINT(1) NOT NULL DEFAULT 1,
  licenceKey VARCHAR(200) NOT NULL DEFAULT '', securePath VARCHAR(200) NOT NULL DEFAULT '');
CREATE TABLE pal_Exceptions (recId INT AUTO_INCREMENT PRIMARY KEY, source VARCHAR(200) NOT NULL DEFAULT '', method VARCHAR(200) NOT NULL DEFAULT '',
  Exception TEXT, userName VARCHAR(300) NOT NULL DEFAULT '', dateCreated DATETIME NOT NULL DEFAULT '1900-01-01');

CREATE TABLE pal_Surface (recId INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100) NOT NULL DEFAULT '', surface VARCHAR(200) NOT NULL DEFAULT '',
  isWizzard TINYINT(1) NOT NULL DEFAULT 0, linkUser TINYINT(1) NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_SurfaceItem (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, createdBy INT NOT NULL DEFAULT 0,
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01', updatedBy INT NOT NULL DEFAULT 0, dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01',
  isActive TINYINT(1) NOT NULL DEFAULT 1, isDeleted TINYINT(1) NOT NULL DEFAULT 0, isWizardCompleted TINYINT(1) NOT NULL DEFAULT 0,
  lastTabCompleted INT NOT NULL DEFAULT 0, userLink INT NOT NULL DEFAULT 0, KEY (surfaceId));
CREATE TABLE pal_SurfaceField (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, parentId INT NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0, surfaceFieldName VARCHAR(150) NOT NULL DEFAULT '', surfaceFieldDisplay VARCHAR(200) NOT NULL DEFAULT '',
  surfaceFieldTypeId INT NOT NULL DEFAULT 0, surfaceDateTypeId INT NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 1,
  isFilter TINYINT(1) NOT NULL DEFAULT 0, isUnique TINYINT(1) NOT NULL DEFAULT 0, isControlled TINYINT(1) NOT NULL DEFAULT 0,
  controlledValue VARCHAR(50) NOT NULL DEFAULT '', isReadOnly TINYINT(1) NOT NULL DEFAULT 0, isComparable TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromWizzard TINYINT(1) NOT NULL DEFAULT 0, required TINYINT(1) NOT NULL DEFAULT 0, alternateView TINYINT(1) NOT NULL DEFAULT 0,
  defaultToCurrent TINYINT(1) NOT NULL DEFAULT 0, defaultValue VARCHAR(200) NOT NULL DEFAULT '', accessLevel INT NOT NULL DEFAULT 0,
  action INT NOT NULL DEFAULT 0, actionType INT NOT NULL DEFAULT 0, actionSource INT NOT NULL DEFAULT 0, actionValue VARCHAR(200) NOT NULL DEFAULT '',
  lookupCategory INT NOT NULL DEFAULT 0, relationalObject VARCHAR(100) NOT NULL DEFAULT '', relationalSurface VARCHAR(100) NOT NULL DEFAULT '',
  relationalValues VARCHAR(200) NOT NULL DEFAULT '', relationalFields INT NOT NULL DEFAULT 0, KEY (surfaceId));
CREATE TABLE pal_SurfaceFieldData (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, surfaceItemId INT NOT NULL DEFAULT 0,
  surfaceFieldID INT NOT NULL DEFAULT 0, surfaceFieldLookupID INT NOT NULL DEFAULT 0, surfaceFieldValueChar TEXT,
  surfaceFieldValueNum INT NOT NULL DEFAULT 0, surfaceFieldValueDecimal DECIMAL(18,4) NOT NULL DEFAULT 0,
  surfaceFieldValueDate DATETIME NOT NULL DEFAULT '1900-01-01', surfaceFieldValueBool TINYINT(1) NOT NULL DEFAULT 0,
  KEY (surfaceItemId), KEY (surfaceFieldID));
CREATE TABLE pal_SurfaceAction (recId INT AUTO_INCREMENT PRIMARY KEY, action VARCHAR(100) NOT NULL DEFAULT '', actionType INT NOT NULL DEFAULT 0);
CREATE TABLE pal_SurfaceLookup (recId INT AUTO_INCREMENT PRIMARY KEY, categoryId INT NOT NULL DEFAULT 0, display VARCHAR(200) NOT NULL DEFAULT '',
  wantsReason TINYINT(1) NOT NULL DEFAULT 0);
CREATE TABLE pal_SurfaceGridOptions (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, addAccessType INT NOT NULL DEFAULT 0,
  allowEdit TINYINT(1) NOT NULL DEFAULT 1, allowFilter TINYINT(1) NOT NULL DEFAULT 0, pagingCount INT NOT NULL DEFAULT 0,
  showAggregate TINYINT(1) NOT NULL DEFAULT 0, surfaceGridEditTypeId INT NOT NULL DEFAULT 0);
CREATE TABLE pal_SurfaceGridAggregate (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, surfaceFieldId INT NOT NULL DEFAULT 0);
-- Item codes handed out per user: codePrefix followed by the next number.
CREATE TABLE pal_SurfaceItemCode (recId INT AUTO_INCREMENT PRIMARY KEY, userId INT NOT NULL DEFAULT 0, codePrefix VARCHAR(50) NOT NULL DEFAULT '',
  lastNumber INT NOT NULL DEFAULT 0);
-- A module: a control a Module field hosts, or (objectName = a model type's full name) the source of a list field's items,
-- read through its valueField and displayField columns.
CREATE TABLE pal_Module (recId INT AUTO_INCREMENT PRIMARY KEY, module VARCHAR(100) NOT NULL DEFAULT '', objectName VARCHAR(100) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1, valueField VARCHAR(100) NOT NULL DEFAULT '', displayField VARCHAR(100) NOT NULL DEFAULT '');
CREATE TABLE pal_SurfaceItemAttachment (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceItemId INT NOT NULL DEFAULT 0,
  surfaceFieldName VARCHAR(150) NOT NULL DEFAULT '', fileName VARCHAR(300) NOT NULL DEFAULT '', title VARCHAR(200) NOT NULL DEFAULT '',
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01');
CREATE TABLE pal_SurfaceItemNote (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceItemId INT NOT NULL DEFAULT 0, note TEXT,
  createdBy INT NOT NULL DEFAULT 0, dateCreated DATETIME NOT NULL DEFAULT '1900-01-01');

CREATE TABLE pal_MedicalPatientVisitLog (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceItemId INT NOT NULL DEFAULT 0,
  signInDate DATETIME NOT NULL DEFAULT '1900-01-01', signOutDate DATETIME NOT NULL DEFAULT '1900-01-01');
-- One measure of a patient (surface item) on a day.
CREATE TABLE pal_MedicalSubjective (recId INT AUTO_INCREMENT PRIMARY KEY, surfaceItemId INT NOT NULL DEFAULT 0,
  subjectiveDate DATE NOT NULL DEFAULT '1900-01-01', measure VARCHAR(100) NOT NULL DEFAULT '', value DECIMAL(18,4), notes TEXT);
CREATE TABLE pal_Report (recId INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(200) NOT NULL DEFAULT '');
CREATE TABLE pal_ReportField (recId INT AUTO_INCREMENT PRIMARY KEY, reportId INT NOT NULL DEFAULT 0, reportFieldName VARCHAR(150) NOT NULL DEFAULT '',
  reportFieldTypeId INT NOT NULL DEFAULT 1, sequence INT NOT NULL DEFAULT 0, surfaceId INT NOT NULL DEFAULT 0, surfaceFieldId INT NOT NULL DEFAULT 0);

CREATE TABLE pal_Content (recId INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(200) NOT NULL DEFAULT '', contentHTML TEXT,
  sequence INT NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_Gallery (recId INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(200) NOT NULL DEFAULT '', fileName VARCHAR(200) NOT NULL DEFAULT '',
  pictureTypeId INT NOT NULL DEFAULT 1, isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_Banner (recId INT AUTO_INCREMENT PRIMARY KEY, bannerTypeId INT NOT NULL DEFAULT 1, title VARCHAR(200) NOT NULL DEFAULT '',
  fileName VARCHAR(200) NOT NULL DEFAULT '', link VARCHAR(300) NOT NULL DEFAULT '', sequence INT NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_Promotion (recId INT AUTO_INCREMENT PRIMARY KEY, caption VARCHAR(200) NOT NULL DEFAULT '', layoutTypeId INT NOT NULL DEFAULT 1,
  showOnHome TINYINT(1) NOT NULL DEFAULT 1, startDate DATETIME NOT NULL DEFAULT '1900-01-01', endDate DATETIME NOT NULL DEFAULT '1900-01-01',
  isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_PromotionFile (recId INT AUTO_INCREMENT PRIMARY KEY, promotionId INT NOT NULL DEFAULT 0, fileName VARCHAR(200) NOT NULL DEFAULT '',
  path VARCHAR(300) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 1);
CREATE TABLE pal_MediSwitchResponse (recId INT AUTO_INCREMENT PRIMARY KEY, practiceCode VARCHAR(50) NOT NULL DEFAULT '',
  responseId VARCHAR(50) NOT NULL DEFAULT '', response TEXT, dateReceived DATETIME NOT NULL DEFAULT '1900-01-01');
CREATE TABLE pal_LoyaltyMember (recId INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(100) NOT NULL DEFAULT '', surname VARCHAR(100) NOT NULL DEFAULT '',
  email VARCHAR(200) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 1);

-- The value a data row shows in the pivot: the lookup's display, else the column of its field's type.
CREATE VIEW v_SurfaceFieldValue AS
SELECT d.surfaceItemId, d.surfaceFieldID,
  CASE WHEN d.surfaceFieldLookupID > 0 AND l.recId IS NOT NULL THEN l.display
       WHEN f.surfaceFieldTypeId = 4 THEN CAST(d.surfaceFieldValueNum AS CHAR)
       WHEN f.surfaceFieldTypeId = 5 THEN CAST(CAST(d.surfaceFieldValueDecimal AS DECIMAL(18,2)) AS CHAR)
       WHEN f.surfaceFieldTypeId = 7 THEN IF(YEAR(d.surfaceFieldValueDate) <= 1900, '', DATE_FORMAT(d.surfaceFieldValueDate, '%d/%m/%Y'))
       WHEN f.surfaceFieldTypeId = 8 THEN IF(d.surfaceFieldValueBool, 'Yes', 'No')
       ELSE d.surfaceFieldValueChar END AS fieldValue
FROM pal_SurfaceFieldData d JOIN pal_SurfaceField f ON f.recId = d.surfaceFieldID
LEFT JOIN pal_SurfaceLookup l ON l.recId = d.surfaceFieldLookupID;

DELIMITER //

-- The pivot of a surface's items (SELECT ... FROM/WHERE, to be completed with conditions and GROUP BY i.recId)
-- and the list of its value columns.
CREATE PROCEDURE sp_SurfacePivot(IN pSurfaceID INT, IN pGridOnly TINYINT, OUT pSql LONGTEXT, OUT pColumns LONGTEXT)
BEGIN
  SET SESSION group_concat_max_len = 16777216;
  SELECT GROUP_CONCAT(CONCAT(', MAX(CASE WHEN v.surfaceFieldID = ', f.recId, ' THEN v.fieldValue END) AS `',
           REPLACE(f.surfaceFieldName, '`', ''), '`') ORDER BY f.sequence, f.recId SEPARATOR ''),
         GROUP_CONCAT(CONCAT('p.`', REPLACE(f.surfaceFieldName, '`', ''), '`') ORDER BY f.sequence, f.recId SEPARATOR ', ')
    INTO pSql, pColumns
    FROM pal_SurfaceField f
   WHERE f.surfaceId = pSurfaceID AND f.surfaceFieldTypeId NOT IN (1, 2, 11, 16) AND (IFNULL(pGridOnly, 0) = 0 OR f.isActive = 1);
  SET pSql = CONCAT('SELECT i.recId AS itemID', IFNULL(pSql, ''),
    ' FROM pal_SurfaceItem i LEFT JOIN v_SurfaceFieldValue v ON v.surfaceItemId = i.recId WHERE i.isDeleted = 0 AND i.surfaceId = ', pSurfaceID);
END //

-- The child items of a parent item (ParentSurfaceItemId field = the parent; 0 gives the template children), newest first,
-- the newest RowLimit of them when RowLimit > 0; GridOnly leaves out inactive fields.
CREATE PROCEDURE sp_GetChildSurfaceData(IN SurfaceID INT, IN ParentSurfaceItemId INT, IN RowLimit INT, IN GridOnly TINYINT)
BEGIN
  CALL sp_SurfacePivot(SurfaceID, GridOnly, @pivot, @columns);
  SET @sql = CONCAT('SELECT * FROM (', @pivot, ' AND i.recId IN (SELECT d.surfaceItemId FROM pal_SurfaceFieldData d',
    ' JOIN pal_SurfaceField f ON f.recId = d.surfaceFieldID WHERE f.surfaceId = ', SurfaceID,
    ' AND f.surfaceFieldName = ''ParentSurfaceItemId'' AND d.surfaceFieldValueNum = ', IFNULL(ParentSurfaceItemId, 0), ')',
    ' GROUP BY i.recId) p ORDER BY p.itemID DESC', IF(IFNULL(RowLimit, 0) > 0, CONCAT(' LIMIT ', RowLimit), ''));
  PREPARE stmt FROM @sql;
  EXECUTE stmt;
  DEALLOCATE PREPARE stmt;
END //

-- A surface's items: the filter text is SQL over the pivot's columns; the search text is looked for in every column.
-- CountOnly gives one row with the count; otherwise MaxRecords > 0 gives the page from StartIndex.
CREATE PROCEDURE sp_GetSurfaceData(IN SurfaceID INT, IN ActiveOnly TINYINT, IN UserLink INT, IN Filter LONGTEXT, IN Search VARCHAR(500),
  IN StartIndex INT, IN MaxRecords INT, IN CountOnly TINYINT, IN OrderBy VARCHAR(500))
BEGIN
  CALL sp_SurfacePivot(SurfaceID, 0, @pivot, @columns);
  SET @search = CONCAT('%', IFNULL(Search, ''), '%');
  SET @sql = CONCAT('SELECT * FROM (', @pivot, IF(ActiveOnly, ' AND i.isActive = 1', ''),
    IF(IFNULL(UserLink, 0) > 0, CONCAT(' AND i.userLink = ', UserLink), ''), ' GROUP BY i.recId) p WHERE 1 = 1',
    IF(IFNULL(Filter, '') <> '', CONCAT(' AND (', Filter, ')'), ''),
    IF(IFNULL(Search, '') <> '' AND @columns IS NOT NULL, CONCAT(' AND CONCAT_WS(''|'', ', @columns, ') LIKE ?'), ' AND ? IS NOT NULL'));
  IF CountOnly THEN
    SET @sql = CONCAT('SELECT COUNT(*) AS total FROM (', @sql, ') c');
  ELSE
    SET @sql = CONCAT(@sql, ' ORDER BY ', IF(IFNULL(OrderBy, '') <> '', OrderBy, 'p.itemID DESC'),
      IF(IFNULL(MaxRecords, 0) > 0, CONCAT(' LIMIT ', IFNULL(StartIndex, 0), ', ', MaxRecords), ''));
  END IF;
  PREPARE stmt FROM @sql;
  EXECUTE stmt USING @search;
  DEALLOCATE PREPARE stmt;
END //

-- The next item code of a user (its prefix and the next number), or '-1' when the user has none.
CREATE PROCEDURE sp_GetNextSurfaceItemCodeByUserId(IN userId INT)
BEGIN
  DECLARE codeId INT DEFAULT NULL;
  SELECT c.recId INTO codeId FROM pal_SurfaceItemCode c WHERE c.userId = userId ORDER BY c.recId LIMIT 1;
  IF codeId IS NULL THEN
    SELECT '-1' AS code;
  ELSE
    UPDATE pal_SurfaceItemCode SET lastNumber = lastNumber + 1 WHERE recId = codeId;
    SELECT CONCAT(codePrefix, lastNumber) AS code FROM pal_SurfaceItemCode WHERE recId = codeId;
  END IF;
END //

-- A patient's subjectives: Date, then one column per measure (oldest day first); WithNotes adds the day's notes.
CREATE PROCEDURE sp_GetSubjectives(IN SurfaceItemId INT, IN WithNotes TINYINT)
BEGIN
  SET SESSION group_concat_max_len = 16777216;
  SELECT GROUP_CONCAT(DISTINCT CONCAT(', MAX(CASE WHEN measure = ', QUOTE(s.measure), ' THEN value END) AS `', REPLACE(s.measure, '`', ''), '`')
         ORDER BY s.measure SEPARATOR '') INTO @measures
    FROM pal_MedicalSubjective s WHERE s.surfaceItemId = SurfaceItemId;
  SET @sql = CONCAT('SELECT subjectiveDate AS Date', IFNULL(@measures, ''),
    IF(WithNotes, ', GROUP_CONCAT(NULLIF(notes, '''') SEPARATOR ''; '') AS Notes', ''),
    ' FROM pal_MedicalSubjective WHERE surfaceItemId = ? GROUP BY subjectiveDate ORDER BY subjectiveDate');
  SET @item = SurfaceItemId;
  PREPARE stmt FROM @sql;
  EXECUTE stmt USING @item;
  DEALLOCATE PREPARE stmt;
END //

DELIMITER ;

-- Seed: the practice's setup and one administrator (admin@example.com / admin).
INSERT INTO pal_Setup (code, isWebsite, licenceKey, securePath) VALUES ('GLOB-1', 1, '', '');
INSERT INTO pal_User (customerCode, email, password, name, surname, userType, isSetup, isActive)
  VALUES ('GLOB-1', 'admin@example.com', 'admin', 'Site', 'Administrator', 4, 1, 1);
