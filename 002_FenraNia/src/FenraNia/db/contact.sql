-- The address books: person_id 1000000000 with public = 1 is the public book, any other person_id a user's own.
CREATE TABLE DOM_CONTACT (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    public INT NOT NULL DEFAULT 0,
    person_id BIGINT NOT NULL,
    group_cnt INT NOT NULL DEFAULT 0,
    name NVARCHAR(100) NOT NULL,
    sex INT NOT NULL DEFAULT 0,
    birthday DATE NULL,
    company_id BIGINT NULL,
    department_id BIGINT NULL,
    job_title NVARCHAR(100) NULL,
    mobile_phone VARCHAR(50) NULL,
    landline VARCHAR(50) NULL,
    email VARCHAR(200) NULL,
    address NVARCHAR(400) NULL,
    notes NVARCHAR(2000) NULL,
    update_flag INT NOT NULL DEFAULT 0,
    last_modified DATETIME NULL,
    status INT NOT NULL DEFAULT 0,
    create_time DATETIME NULL,
    version INT NOT NULL DEFAULT 1
);

-- A contact's groups; group_id -1 is "ungrouped".
CREATE TABLE DOM_CONTACT_RELATION (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    person_id BIGINT NOT NULL,
    contact_id BIGINT NOT NULL,
    group_id BIGINT NOT NULL,
    update_flag INT NOT NULL DEFAULT 0,
    last_modified DATETIME NULL,
    status INT NOT NULL DEFAULT 0,
    create_time DATETIME NULL,
    version INT NOT NULL DEFAULT 1
);

CREATE TABLE DOM_CONTACT_GROUP (
    id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    person_id BIGINT NOT NULL,
    public INT NOT NULL DEFAULT 0,
    name NVARCHAR(100) NOT NULL,
    notes NVARCHAR(2000) NULL,
    update_flag INT NOT NULL DEFAULT 0,
    last_modified DATETIME NULL,
    status INT NOT NULL DEFAULT 0,
    create_time DATETIME NULL,
    version INT NOT NULL DEFAULT 1
);

-- The departments as the contact pages read them: one company (0) holds them all.
-- The workflow pages read it too (DEPT_ID, DEPT_NAME, ...: the columns of flow.sql's T_DEPARTMENT).
CREATE VIEW DEPARTMENT AS SELECT CAST(DepartmentId AS SIGNED) AS id, 0 AS company_id, Name AS name,
    DepartmentId AS DEPT_ID, Name AS DEPT_NAME, 0 AS DEPT_PARENT, DepartmentId AS ORDER_NO, DepartmentId AS CLASS_NO FROM departments;
