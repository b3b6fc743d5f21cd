-- The second database that xDataAlt reads (tables without prefix).
CREATE TABLE AccessUsers (userId INT AUTO_INCREMENT PRIMARY KEY, userFirstname VARCHAR(100) NOT NULL DEFAULT '',
  userLastname VARCHAR(100) NOT NULL DEFAULT '', userEmailAddress VARCHAR(200) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 1, isPurged TINYINT(1) NOT NULL DEFAULT 0);
