-- Meeting rooms, meetings with their slots, attachments and minutes (office/mgmt/meeting).
CREATE TABLE tbm_meeting_room (
    room_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    room_name NVARCHAR(100) NOT NULL,
    usage_status INT NOT NULL DEFAULT 0,
    capacity BIGINT NOT NULL DEFAULT 0,
    opening_hours BIGINT NOT NULL DEFAULT 0,
    city NVARCHAR(100) NULL,
    location NVARCHAR(200) NULL,
    equipment_checklist TEXT NULL,
    description TEXT NULL,
    created_by INT NULL,
    publisher_id INT NULL
);

-- attendee: user ids, to_content: department ids, each list as "1-2". from_user_id: "U" + user id.
-- room_id 0: another place. repeat_id: 0 none, 1, 2, or 3 on the weekdays listed.
CREATE TABLE tbm_meeting_mgmt (
    meeting_id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    room_id INT NOT NULL DEFAULT 0,
    is_other_location INT NOT NULL DEFAULT 0,
    attendee VARCHAR(500) NOT NULL DEFAULT '',
    attendee_name NVARCHAR(1000) NOT NULL DEFAULT '',
    to_content VARCHAR(500) NOT NULL DEFAULT '',
    to_name NVARCHAR(1000) NOT NULL DEFAULT '',
    guest NVARCHAR(500) NOT NULL DEFAULT '',
    start_date DATETIME NOT NULL,
    start_time DATETIME NOT NULL,
    end_time DATETIME NOT NULL,
    title NVARCHAR(200) NOT NULL,
    agenda TEXT NULL,
    content TEXT NULL,
    richtext TEXT NULL,
    is_multi_day INT NOT NULL DEFAULT 0,
    repeat_id INT NOT NULL DEFAULT 0,
    weekdays VARCHAR(20) NOT NULL DEFAULT '',
    is_publish INT NOT NULL DEFAULT 1,
    from_user_id VARCHAR(20) NOT NULL DEFAULT '',
    from_dept_id INT NOT NULL DEFAULT 0,
    create_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbm_meeting_mgmt_Schedule (
    schedule_id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    meeting_id BIGINT NOT NULL,
    date DATE NOT NULL,
    start_time VARCHAR(8) NOT NULL,
    end_time VARCHAR(8) NOT NULL,
    schedule_agenda TEXT NULL
);

-- One row per file; the file is kept at {storage}/data/userdata/{client}/office/meeting_mgmt/{file_id}.
CREATE TABLE tbm_meeting_mgmt_attach (
    attach_id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    form_name VARCHAR(50) NOT NULL,
    foreign_id BIGINT NOT NULL,
    file_id VARCHAR(50) NOT NULL,
    file_name NVARCHAR(255) NOT NULL,
    client_id VARCHAR(50) NOT NULL,
    editor_org_id VARCHAR(20) NOT NULL DEFAULT '',
    edit_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE tbm_meeting_minutes (
    oid BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    foreign_id BIGINT NOT NULL,
    content LONGTEXT NOT NULL,
    from_user_id VARCHAR(20) NOT NULL,
    create_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Edit tokens of the rows that a user has open.
CREATE TABLE tbs_token (
    table_name VARCHAR(100) NOT NULL,
    ref_name VARCHAR(100) NOT NULL,
    ind_key BIGINT NOT NULL,
    token VARCHAR(200) NOT NULL,
    PRIMARY KEY (table_name, ref_name, ind_key)
);

-- The user-side names of the same rows.
CREATE VIEW fl_meeting_room AS
    SELECT room_id AS meetingRoomId, room_name AS meetingRoomName, capacity, location, description FROM tbm_meeting_room;

CREATE VIEW fl_meeting AS
    SELECT meeting_id AS meetingId, room_id AS meetingRoomId, title AS subject, content, start_time AS beginTime, end_time AS endTime,
        attendee, to_content, from_user_id, create_time, repeat_id AS repeatId, weekdays FROM tbm_meeting_mgmt;
