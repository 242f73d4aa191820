-- Work reports: one OaSocial row a report (OaTypeId 35), sent by OaFromUser to OaToUser; OaFile rows are its files.
CREATE TABLE OaSocial (
    OaId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OaFromUser VARCHAR(20) NOT NULL,
    OaToUser VARCHAR(20) NOT NULL,
    OaTypeId VARCHAR(10) NOT NULL,
    OaFunction VARCHAR(10) NOT NULL,
    OaAction VARCHAR(10) NOT NULL,
    OaExpireTime VARCHAR(14) NOT NULL,
    OaCreateTime VARCHAR(14) NOT NULL,
    OaTouchTime VARCHAR(14) NOT NULL,
    OaReadFlag CHAR(1) NOT NULL,
    OaDeleteFromFlag CHAR(1) NOT NULL,
    OaDeleteToFlag CHAR(1) NOT NULL,
    OaLink VARCHAR(500) NOT NULL,
    OaTitle NVARCHAR(300) NOT NULL,
    OaBlock CHAR(1) NOT NULL,
    OaSmallBlock CHAR(1) NOT NULL,
    OaMediumBlock CHAR(1) NOT NULL,
    OaLargeBlock CHAR(1) NOT NULL,
    OaFileBlock CHAR(1) NOT NULL,
    OaFile CHAR(1) NOT NULL,
    OaCaption LONGTEXT NOT NULL,
    OaMemo LONGTEXT NOT NULL
);

CREATE TABLE OaFile (
    OaId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OaType VARCHAR(10) NOT NULL DEFAULT '',
    OaStatus CHAR(1) NOT NULL DEFAULT 'Y',
    OaFromUser VARCHAR(20) NOT NULL DEFAULT '',
    OaToUser VARCHAR(20) NOT NULL DEFAULT '',
    OaExpireTime VARCHAR(14) NOT NULL DEFAULT '',
    OaCreateTime VARCHAR(14) NOT NULL DEFAULT '',
    OaTouchTime VARCHAR(14) NOT NULL DEFAULT '',
    OaTitle NVARCHAR(300) NOT NULL,
    OaMemo1 VARCHAR(100) NOT NULL DEFAULT '0',
    OaMemo2 VARCHAR(100) NOT NULL DEFAULT '',
    OaMemo3 VARCHAR(100) NOT NULL DEFAULT '',
    OaMemo4 VARCHAR(100) NOT NULL DEFAULT '',
    OaMemo5 VARCHAR(100) NOT NULL DEFAULT '',
    OaMemo LONGTEXT,
    AIOaGuid CHAR(36) NOT NULL,
    ColumnKey BIGINT NOT NULL DEFAULT 0,
    OaFrameId VARCHAR(50) NOT NULL DEFAULT ''
);

-- The user that WebCore's statements run for (it sets @OaLoginUser before each).
CREATE FUNCTION OaLoginUser() RETURNS VARCHAR(20) NOT DETERMINISTIC NO SQL RETURN @OaLoginUser;

-- The signed-in user's reports: OKStateCount 0 those sent to him, 1 those he sent; OKOtherId and OKName are the other side.
CREATE VIEW HelpA000026 AS
SELECT S.OaId AS OKId, U.UserId AS OKOtherId, S.OaFromUser AS OKFromId, U.DepartmentId AS OKFromGroup, U.Name AS OKName,
    S.OaFunction AS OKFunction, STR_TO_DATE(S.OaCreateTime, '%y%m%d%H%i%s') AS OKDate, S.OaTitle AS OKTitle, S.OaMemo AS OKMemo,
    B.Box AS OKStateCount, S.OaAction AS OKMethod, '' AS OKFlow, '' AS OKFlowMethod, '' AS OKFlowResult, '' AS OKFlowMemo,
    (SELECT GROUP_CONCAT(CONCAT(F.OaTitle, ':', F.OaMemo1, ':', F.OaId, ';') SEPARATOR '') FROM OaFile F WHERE F.ColumnKey = S.OaId) AS OKFileName,
    '' AS OKFileType, '' AS OKFileMemo, S.OaReadFlag AS OKReadFlag, '' AS OKImage
FROM OaSocial S
JOIN (SELECT '0' AS Box UNION ALL SELECT '1') B
JOIN users U ON U.UserId = IF(B.Box = '0', S.OaFromUser, S.OaToUser)
WHERE S.OaTypeId = '35' AND IF(B.Box = '0', S.OaToUser, S.OaFromUser) = OaLoginUser()
    AND IF(B.Box = '0', S.OaDeleteToFlag, S.OaDeleteFromFlag) = '0';

-- The reports a user wrote (work_day: Unix seconds of OaCreateTime, which is UTC+8), and those of a day (work_date).
CREATE VIEW office_workreport AS
SELECT OaId AS record_id, TIMESTAMPDIFF(SECOND, '1970-01-01 08:00:00', STR_TO_DATE(OaCreateTime, '%y%m%d%H%i%s')) AS work_day,
    OaMemo AS content, OaFromUser AS mod_user_id, STR_TO_DATE(OaCreateTime, '%y%m%d%H%i%s') AS mod_date
FROM OaSocial WHERE OaTypeId = '35' AND OaDeleteFromFlag = '0';

CREATE VIEW office_workreport_new AS
SELECT record_id, work_day, work_day - MOD(work_day + 28800, 86400) AS work_date, content, 0 AS directory_id, mod_user_id, mod_date
FROM office_workreport;

CREATE VIEW org_regular_user AS SELECT UserId AS regular_user_id, CAST(NULL AS CHAR) AS position_name FROM users;

CREATE VIEW OaEmployee AS SELECT UserId AS OaUserID FROM users;

CREATE VIEW EG10 AS SELECT UserId AS EG1, UserId AS EG10, Name AS EG102 FROM users;
