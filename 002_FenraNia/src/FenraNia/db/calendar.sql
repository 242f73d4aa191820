-- Each user's own calendar events.
CREATE TABLE calendar_events (
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserId VARCHAR(20) NOT NULL,
    Title NVARCHAR(200) NOT NULL,
    StartTime DATETIME NOT NULL,
    EndTime DATETIME NULL,
    AllDay BOOLEAN NOT NULL
);
