CREATE VIEW T_USER AS
    SELECT UserId AS USER_ID, Name AS USER_NAME, Account AS USER_NO, DepartmentId AS DEPT_ID, RoleId AS USER_PRIV,
        IsAdmin AS IS_ADMIN, 0 AS USER_LEVEL_ID, '' AS LEVEL_NO, 0 AS USER_SORT, 0 AS NOT_LOGIN
    FROM users;
CREATE VIEW USER AS SELECT * FROM T_USER;

CREATE VIEW T_DEPARTMENT AS
    SELECT DepartmentId AS DEPT_ID, Name AS DEPT_NAME, 0 AS DEPT_PARENT, DepartmentId AS ORDER_NO, DepartmentId AS CLASS_NO
    FROM departments;
-- DEPARTMENT, the same with the contacts' columns, is in contact.sql.

-- Categories of flows.
CREATE TABLE T_FLOW_TYPE (
    FLOW_TYPE_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FLOW_TYPE_NAME NVARCHAR(100) NOT NULL,
    ORDER_NO INT NOT NULL DEFAULT 0
);

-- Flows: FLOW_SORT is the category, FLOW_MODEL 1 a fixed flow, 2 a free one.
CREATE TABLE flow_type (
    FLOW_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FLOW_NAME NVARCHAR(200) NOT NULL,
    FLOW_SORT INT NOT NULL DEFAULT 0,
    FLOW_MODEL INT NOT NULL DEFAULT 1,
    FLOW_COUNTER INT NOT NULL DEFAULT 0,
    FORM_ID INT NOT NULL DEFAULT 0,
    LEVEL_LIMIT INT NOT NULL DEFAULT 0,
    MANAGE_USER_ID VARCHAR(1000) NOT NULL DEFAULT '',
    MANAGE_DEPT_ID VARCHAR(1000) NOT NULL DEFAULT '',
    MANAGE_PRIV_ID VARCHAR(1000) NOT NULL DEFAULT '0',
    AUTO_NAME NVARCHAR(200) NOT NULL DEFAULT '',
    CLASS_ORDER INT NOT NULL DEFAULT 0,
    IS_FOLDER INT NOT NULL DEFAULT 0,
    ROW_INDEX INT NOT NULL DEFAULT 0,
    art_charset VARCHAR(20) NOT NULL DEFAULT '',
    art_rec_fields TEXT, art_rec_fields_url TEXT, art_view_field TEXT,
    art_sub_view_fields TEXT, art_sub_view_fields_url TEXT, art_search_form_list TEXT, art_search_form_list_url TEXT,
    art_other_subview1_title NVARCHAR(200), art_other_subview1_fields TEXT, art_other_subview1_fields_url TEXT,
    art_other_subview2_title NVARCHAR(200), art_other_subview2_fields TEXT, art_other_subview2_fields_url TEXT,
    art_other_subview3_title NVARCHAR(200), art_other_subview3_fields TEXT, art_other_subview3_fields_url TEXT
);

CREATE VIEW T_FLOW AS
    SELECT FLOW_ID, FLOW_NAME, FLOW_SORT AS FLOW_TYPE, FLOW_MODEL, FLOW_COUNTER, FORM_ID, LEVEL_LIMIT, MANAGE_USER_ID, MANAGE_DEPT_ID,
        MANAGE_PRIV_ID, AUTO_NAME, CLASS_ORDER
    FROM flow_type;

CREATE VIEW art AS
    SELECT FLOW_ID AS art_id, FLOW_NAME AS art_name, art_charset, art_rec_fields, art_rec_fields_url, art_view_field,
        art_sub_view_fields, art_sub_view_fields_url, art_search_form_list, art_search_form_list_url,
        art_other_subview1_title, art_other_subview1_fields, art_other_subview1_fields_url,
        art_other_subview2_title, art_other_subview2_fields, art_other_subview2_fields_url,
        art_other_subview3_title, art_other_subview3_fields, art_other_subview3_fields_url
    FROM flow_type;

-- Step definitions of a flow (run_id NULL); a row with a run_id belongs to that run.
CREATE TABLE flow_process (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FLOW_ID INT NOT NULL,
    PRCS_ID INT NOT NULL,
    PRCS_NAME NVARCHAR(200) NOT NULL,
    PARENT_PRCS INT NOT NULL DEFAULT 0,
    run_id BIGINT,
    flow_run_func NVARCHAR(200) NOT NULL DEFAULT '',
    function_id INT NOT NULL DEFAULT 0
);

CREATE TABLE form (
    FORM_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    FORM_NAME NVARCHAR(200) NOT NULL DEFAULT '',
    FORM_MULTI_AUTHORIZE INT NOT NULL DEFAULT 0
);

CREATE TABLE flow_type_form_run_rel (
    FLOW_ID INT NOT NULL,
    FORM_DESIGN_ID INT NOT NULL
);

-- Runs. END_TIME is the zero date while the run is open. PRCS_FLAG: 1 new, 2 in hand, 3 forwarded, 4 done.
-- The bin's del_flag and the lists' DELETE_FLAG are one flag (the triggers keep them equal).
CREATE TABLE flow_run (
    RUN_ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RUN_NAME NVARCHAR(200) NOT NULL,
    FLOW_ID INT NOT NULL DEFAULT 0,
    BEGIN_USER VARCHAR(20) NOT NULL DEFAULT '',
    BEGIN_TIME DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    END_TIME DATETIME NOT NULL DEFAULT '0000-00-00 00:00:00',
    PARENT BIGINT NOT NULL DEFAULT 0,
    ATTACHMENT_ID TEXT,
    ATTACHMENT_NAME TEXT,
    FORM_ID INT NOT NULL DEFAULT 0,
    ROW_AUTHORITY VARCHAR(200) NOT NULL DEFAULT '',
    COL_AUTHORITY VARCHAR(200) NOT NULL DEFAULT '',
    PRCS_AUTHORITY VARCHAR(200) NOT NULL DEFAULT '',
    FLOW_PRCS INT NOT NULL DEFAULT 1,
    FLOW_MODEL INT NOT NULL DEFAULT 1,
    FLOW_TYPE INT AS (FLOW_MODEL) VIRTUAL,
    PRCS_ID INT NOT NULL DEFAULT 1,
    OP_FLAG INT NOT NULL DEFAULT 1,
    PRINT_MODEL INT NOT NULL DEFAULT 0,
    HISTORY_YEAR INT NOT NULL DEFAULT 0,
    PRCS_FLAG INT NOT NULL DEFAULT 1,
    TO_ID VARCHAR(20),
    PRCS_TIME DATETIME,
    DELETE_FLAG INT,
    del_flag INT NOT NULL DEFAULT 0,
    create_time DATETIME AS (BEGIN_TIME) VIRTUAL
);

-- The steps of a run: PRCS_ID its number in the run, FLOW_PRCS the step definition, OP_FLAG 1 the main handler,
-- PARENT_ID 0 on the main line; PRCS_USER, PRCS_DEPT, PRCS_PRIV the users, departments and roles that may take it.
CREATE TABLE flow_run_process (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RUN_ID BIGINT NOT NULL,
    PRCS_ID INT NOT NULL,
    FLOW_ID INT NOT NULL,
    FLOW_PRCS INT NOT NULL DEFAULT 1,
    USER_ID VARCHAR(20) NOT NULL,
    PARENT_ID INT,
    OP_FLAG INT NOT NULL DEFAULT 1,
    PRCS_FLAG INT NOT NULL DEFAULT 1,
    INPUT_USER VARCHAR(20) NOT NULL DEFAULT '',
    PRE_USER VARCHAR(20) NOT NULL DEFAULT '',
    PRCS_USER VARCHAR(1000) NOT NULL DEFAULT '',
    PRCS_DEPT VARCHAR(1000) NOT NULL DEFAULT '',
    PRCS_PRIV VARCHAR(1000) NOT NULL DEFAULT '',
    CREATE_TIME DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    PRCS_TIME DATETIME,
    DELIVER_TIME DATETIME,
    END_TIME DATETIME,
    TIMEOUT INT NOT NULL DEFAULT 0,
    DELETE_FLAG INT,
    del_flag INT NOT NULL DEFAULT 0
);

CREATE TRIGGER flow_run_flag_insert BEFORE INSERT ON flow_run FOR EACH ROW
    SET NEW.DELETE_FLAG = COALESCE(NEW.DELETE_FLAG, NEW.del_flag), NEW.del_flag = COALESCE(NEW.DELETE_FLAG, 0);
CREATE TRIGGER flow_run_flag_update BEFORE UPDATE ON flow_run FOR EACH ROW
    SET NEW.DELETE_FLAG = IF(NEW.del_flag <=> OLD.del_flag, NEW.DELETE_FLAG, NEW.del_flag), NEW.del_flag = COALESCE(NEW.DELETE_FLAG, 0);
CREATE TRIGGER flow_run_process_flag_insert BEFORE INSERT ON flow_run_process FOR EACH ROW
    SET NEW.DELETE_FLAG = COALESCE(NEW.DELETE_FLAG, NEW.del_flag), NEW.del_flag = COALESCE(NEW.DELETE_FLAG, 0);
CREATE TRIGGER flow_run_process_flag_update BEFORE UPDATE ON flow_run_process FOR EACH ROW
    SET NEW.DELETE_FLAG = IF(NEW.del_flag <=> OLD.del_flag, NEW.DELETE_FLAG, NEW.del_flag), NEW.del_flag = COALESCE(NEW.DELETE_FLAG, 0);

CREATE VIEW T_FLOW_RUN AS
    SELECT R.RUN_ID, R.RUN_NAME, R.FLOW_ID, F.FLOW_NAME, R.BEGIN_USER, U.Name AS BEGIN_NAME, D.Name AS CREATE_NAME, R.BEGIN_TIME,
        R.END_TIME, R.ATTACHMENT_ID, R.ATTACHMENT_NAME
    FROM flow_run R
    LEFT JOIN flow_type F ON F.FLOW_ID = R.FLOW_ID
    LEFT JOIN users U ON U.UserId = R.BEGIN_USER
    LEFT JOIN departments D ON D.DepartmentId = U.DepartmentId;

-- The lists' FLOW_PRCS is the branch (0 = main line).
CREATE VIEW T_FLOW_PROCESS AS
    SELECT P.RUN_ID, P.PRCS_ID, P.FLOW_ID, COALESCE(P.PARENT_ID, 0) AS FLOW_PRCS, P.USER_ID, R.BEGIN_USER, P.INPUT_USER, P.PRE_USER,
        P.PRCS_USER, P.PRCS_DEPT, P.PRCS_PRIV, P.PRCS_FLAG, P.PRCS_TIME, COALESCE(P.DELETE_FLAG, 0) AS DELETE_FLAG,
        S.PRCS_NAME, U.Name AS PRCS_USER_NAME
    FROM flow_run_process P
    JOIN flow_run R ON R.RUN_ID = P.RUN_ID
    LEFT JOIN flow_process S ON S.FLOW_ID = P.FLOW_ID AND S.PRCS_ID = P.FLOW_PRCS
    LEFT JOIN users U ON U.UserId = P.USER_ID;

CREATE TABLE flow_run_log (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RUN_ID BIGINT NOT NULL,
    FLOW_ID INT NOT NULL,
    PRCS_ID INT NOT NULL DEFAULT 0,
    FROM_PRCS INT NOT NULL DEFAULT 0,
    FLOW_PRCS INT NOT NULL DEFAULT 0,
    OP_FLAG INT NOT NULL DEFAULT 0,
    USER_ID VARCHAR(20) NOT NULL,
    TO_USER VARCHAR(20) NOT NULL DEFAULT '',
    LOG_TIME DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CONTENT NVARCHAR(1000) NOT NULL DEFAULT ''
);

CREATE TABLE flow_run_feedback (
    FEED_ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RUN_ID BIGINT NOT NULL,
    PRCS_ID INT NOT NULL DEFAULT 0,
    USER_ID VARCHAR(20) NOT NULL,
    CONTENT LONGTEXT NOT NULL,
    EDIT_TIME DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE T_FLOW_TO_FLOW (
    RUN_ID BIGINT NOT NULL,
    FATHER_RUN BIGINT NOT NULL,
    CHILD_RUN BIGINT NOT NULL
);

-- Attached files: ATTACH_CLASS is TAttachmentService.CLASS_OA (a run's files) or CLASS_WORKFLOW (a comment's).
CREATE TABLE T_ATTACHMENT (
    ATTACH_ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RUN_ID BIGINT NOT NULL,
    SORT_ID INT NOT NULL DEFAULT 0,
    ITEM_ID VARCHAR(20) NOT NULL DEFAULT '',
    ATTACH_CLASS INT NOT NULL DEFAULT 0,
    ATTACH_NAME NVARCHAR(260) NOT NULL,
    USER_ID VARCHAR(20) NOT NULL,
    UPLOAD_TIME DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Runs whose attachments were changed (TAutoIdService).
CREATE TABLE flow_auto_id (
    PARENT_ID_NAME VARCHAR(50) NOT NULL,
    PARENT_ID BIGINT NOT NULL,
    PRIMARY KEY (PARENT_ID_NAME, PARENT_ID)
);

-- Common words by dictionary code.
CREATE TABLE flow_wording (
    WORDING_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DICT_CODE VARCHAR(50) NOT NULL,
    WORDING NVARCHAR(200) NOT NULL,
    ORDER_NO INT NOT NULL DEFAULT 0
);

-- The settings and their view T_PARAMETER are in appearance.sql.
INSERT INTO system_config (var_name, var_value) VALUES ('AJAX_LIST_RELOAD_INTERVAL', '60');
INSERT INTO T_FLOW_TYPE (FLOW_TYPE_ID, FLOW_TYPE_NAME, ORDER_NO) VALUES (1, N'Administration', 1);
INSERT INTO flow_type (FLOW_ID, FLOW_NAME, FLOW_SORT, FLOW_MODEL, FLOW_COUNTER, FORM_ID) VALUES (1, N'Leave request', 1, 1, 1, 1);
INSERT INTO form (FORM_ID, FORM_NAME) VALUES (1, N'Leave form');
INSERT INTO flow_type_form_run_rel (FLOW_ID, FORM_DESIGN_ID) VALUES (1, 1);
INSERT INTO flow_process (FLOW_ID, PRCS_ID, PRCS_NAME, PARENT_PRCS) VALUES (1, 1, N'Apply', 0), (1, 2, N'Approve', 1), (1, 3, N'Archive', 2);
INSERT INTO flow_wording (DICT_CODE, WORDING, ORDER_NO) VALUES ('opinion', N'Agreed', 1), ('opinion', N'Not agreed', 2);

-- The ordinary user's runs, one in each state; the administrator holds the later steps.
-- 1: new, at step 1.  2: forwarded to step 2 and signed there by the administrator.  3: at a countersign (PRCS_FLAG 12).
-- 4: finished.  5: finished and flagged deleted.  6: forwarded to step 2, not yet taken up.
INSERT INTO flow_run (RUN_ID, RUN_NAME, FLOW_ID, BEGIN_USER, BEGIN_TIME, END_TIME, FORM_ID, PRCS_ID, PRCS_FLAG, TO_ID, DELETE_FLAG) VALUES
    (1, N'Leave request 1', 1, '2', NOW(), '0000-00-00 00:00:00', 1, 1, 1, '2', NULL),
    (2, N'Leave request 2', 1, '2', NOW(), '0000-00-00 00:00:00', 1, 2, 3, '1', NULL),
    (3, N'Leave request 3', 1, '2', NOW(), '0000-00-00 00:00:00', 1, 2, 2, '1', NULL),
    (4, N'Leave request 4', 1, '2', NOW(), NOW(), 1, 3, 4, NULL, NULL),
    (5, N'Leave request 5', 1, '2', NOW(), NOW(), 1, 3, 4, NULL, 1),
    (6, N'Leave request 6', 1, '2', NOW(), '0000-00-00 00:00:00', 1, 2, 1, '1', NULL);
INSERT INTO flow_run_process (RUN_ID, PRCS_ID, FLOW_ID, FLOW_PRCS, USER_ID, OP_FLAG, PRCS_FLAG, PRE_USER, PRCS_TIME, DELIVER_TIME, DELETE_FLAG) VALUES
    (1, 1, 1, 1, '2', 1, 1, '', NULL, NULL, NULL),
    (2, 1, 1, 1, '2', 2, 4, '', NOW(), NOW(), NULL),
    (2, 2, 1, 2, '1', 1, 4, '2', NOW(), NOW(), NULL),
    (3, 1, 1, 1, '2', 2, 4, '', NOW(), NOW(), NULL),
    (3, 2, 1, 2, '1', 1, 12, '2', NULL, NULL, NULL),
    (4, 1, 1, 1, '2', 1, 4, '', NULL, NOW(), NULL),
    (4, 2, 1, 2, '1', 1, 4, '2', NOW(), NOW(), NULL),
    (5, 1, 1, 1, '2', 1, 4, '', NOW(), NOW(), 1),
    (6, 1, 1, 1, '2', 2, 4, '', NOW(), NOW(), NULL),
    (6, 2, 1, 2, '1', 1, 1, '2', NULL, NULL, NULL);
INSERT INTO flow_run_log (RUN_ID, FLOW_ID, PRCS_ID, FROM_PRCS, FLOW_PRCS, OP_FLAG, USER_ID) VALUES (2, 1, 1, 1, 2, 1, '2');
