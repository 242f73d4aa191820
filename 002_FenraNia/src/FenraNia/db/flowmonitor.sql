-- The handler settings of a step that flow/type/step_edit saves: PRCS_USER, PRCS_DEPT, PRCS_PRIV the users, departments
-- and roles that may take it (all empty: anyone); USER_FILTER 1 only those of the forwarding user's department;
-- AUTO_TYPE, USER_LOCK as saved; TOP_DEFAULT 1 the first of them is the host; TIMEOUT 1 = 8 hours, 2 = 48 hours, n = n days.
ALTER TABLE flow_process ADD PRCS_USER VARCHAR(1000) NOT NULL DEFAULT '', ADD PRCS_DEPT VARCHAR(1000) NOT NULL DEFAULT '',
    ADD PRCS_PRIV VARCHAR(1000) NOT NULL DEFAULT '', ADD USER_FILTER INT NOT NULL DEFAULT 0, ADD AUTO_TYPE INT NOT NULL DEFAULT 0,
    ADD USER_LOCK INT NOT NULL DEFAULT 0, ADD TOP_DEFAULT INT NOT NULL DEFAULT 1, ADD TIMEOUT INT NOT NULL DEFAULT 0;
-- The administrator approves; the ordinary user's department archives.
UPDATE flow_process SET PRCS_USER = '1', TIMEOUT = 1 WHERE FLOW_ID = 1 AND PRCS_ID = 2;
UPDATE flow_process SET PRCS_DEPT = '2' WHERE FLOW_ID = 1 AND PRCS_ID = 3;
