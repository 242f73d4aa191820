-- Runs that an attendance record rests on (a leave request's run): the search and the bin keep them.
CREATE TABLE attendance_manage (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    run_id BIGINT NOT NULL
);
