-- Internal mail: one inbox row per addressee, one outbox row per addressee on the sender's side.
CREATE TABLE sys_email_outbox (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    subject NVARCHAR(500) NOT NULL,
    content LONGTEXT NOT NULL,
    send_time DATETIME NOT NULL,
    readflag INT NOT NULL DEFAULT -1,
    readtime DATETIME NULL,
    status INT NOT NULL DEFAULT 0,
    audit_time DATETIME NULL,
    deleted INT NOT NULL DEFAULT 0,
    attachment BIGINT NOT NULL DEFAULT 0,
    attachmentinfo TEXT NOT NULL,
    allow_forward INT NOT NULL DEFAULT 1,
    to_type CHAR(1) NOT NULL DEFAULT 'U',
    to_id BIGINT NOT NULL,
    to_deptname NVARCHAR(100) NOT NULL,
    from_type CHAR(1) NOT NULL DEFAULT 'U',
    from_id BIGINT NOT NULL,
    from_deptname NVARCHAR(100) NOT NULL
);

-- The same columns, and the sender's row. deleted: 0 in the inbox, 1 in the recycled inbox.
CREATE TABLE sys_email_inbox LIKE sys_email_outbox;
ALTER TABLE sys_email_inbox ADD outbox_id BIGINT NOT NULL;

-- The sender's copy shows whether the addressee has read the mail.
CREATE TRIGGER sys_email_inbox_read AFTER UPDATE ON sys_email_inbox FOR EACH ROW
    UPDATE sys_email_outbox SET readflag = NEW.readflag, readtime = NEW.readtime WHERE id = NEW.outbox_id;

CREATE VIEW fl_email_user AS
    SELECT id AS emailUserId, id AS emailId, to_id AS userId FROM sys_email_inbox WHERE deleted = 0;

-- Stored files; file_path is relative to RootPath. work_type 1: mail, whose attachment is the work_id.
CREATE TABLE sys_file (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    file_name NVARCHAR(255) NOT NULL,
    file_size BIGINT NOT NULL,
    file_path NVARCHAR(500) NOT NULL,
    sys_user_id BIGINT NOT NULL,
    work_type INT NOT NULL,
    work_id BIGINT NOT NULL DEFAULT 0,
    deleted INT NOT NULL DEFAULT 0,
    status INT NOT NULL DEFAULT 0,
    create_time DATETIME NOT NULL
);

CREATE VIEW fl_file AS
    SELECT id AS attachmentId, sys_user_id, file_name, file_path FROM sys_file WHERE deleted = 0;

-- Value lists: 1 mail status, 14 sender type, 15 read flag, 18 role names; 13 user names come from users.
CREATE TABLE json_value_item (
    json_value_type_id INT NOT NULL,
    json_value_id BIGINT NOT NULL,
    json_value_value NVARCHAR(50) NOT NULL,
    json_value_field NVARCHAR(100) NOT NULL,
    json_value_status INT NOT NULL DEFAULT 0,
    typetext NVARCHAR(100) NOT NULL
);

INSERT INTO json_value_item (json_value_type_id, json_value_id, json_value_value, json_value_field, typetext) VALUES
    (1, 0, '0', 'status', N'Sent'), (1, 1, '1', 'status', N'Audited'), (1, 2, '2', 'status', N'Draft'),
    (14, 1, 'U', 'from_type', N'User'), (14, 2, 'R', 'from_type', N'Role'),
    (15, 1, '-1', 'readflag', N'Unread'), (15, 2, '0', 'readflag', N'Read'),
    (18, 1, '1', N'Administrators', N'Administrators'), (18, 2, '2', N'Users', N'Users');

CREATE VIEW json_value AS
    SELECT json_value_type_id, json_value_id, json_value_value, json_value_field, json_value_status, typetext FROM json_value_item
    UNION ALL
    SELECT 13, CAST(UserId AS SIGNED), UserId, Name, 0, Name FROM users;
