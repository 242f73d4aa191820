-- The word pad's documents; OaContent holds the HTML encoded as the page stores it.
CREATE TABLE OaWord (
    OaId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OaSubject NVARCHAR(200) NOT NULL,
    OaContent LONGTEXT NOT NULL
);

-- Settings kept per user (AltpConfigMgr), such as the word pad's last search.
CREATE TABLE AltpConfig (
    UserId VARCHAR(20) NOT NULL,
    ConfigKey VARCHAR(100) NOT NULL,
    ConfigValue NVARCHAR(1000) NOT NULL,
    PRIMARY KEY (UserId, ConfigKey)
);

-- The document picker: the documents whose subject holds p_subject ('' for all).
CREATE PROCEDURE spOaWord000007Read(IN p_subject NVARCHAR(200))
    SELECT OaId, OaSubject, OaContent FROM OaWord WHERE OaSubject LIKE CONCAT('%', p_subject, '%') ORDER BY OaSubject, OaId;

-- Writes a document: p_action is add, update, delete or clone (a copy of document p_id).
CREATE PROCEDURE spOaWord000007Act(IN p_action VARCHAR(10), IN p_id BIGINT, IN p_subject NVARCHAR(200), IN p_content LONGTEXT)
BEGIN
    IF p_action = 'add' THEN
        INSERT INTO OaWord (OaSubject, OaContent) VALUES (p_subject, p_content);
    ELSEIF p_action = 'update' THEN
        UPDATE OaWord SET OaSubject = p_subject, OaContent = p_content WHERE OaId = p_id;
    ELSEIF p_action = 'delete' THEN
        DELETE FROM OaWord WHERE OaId = p_id;
    ELSEIF p_action = 'clone' THEN
        INSERT INTO OaWord (OaSubject, OaContent) SELECT OaSubject, OaContent FROM OaWord WHERE OaId = p_id;
    END IF;
END;
