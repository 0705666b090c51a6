-- The database that the Model classes (cAccount, cBot, cMap, cMatch) read and write.
-- The code names tables with capitals and the database as both PlanetWar and planetwar: serve it
-- from a server started with lower_case_table_names=1.
CREATE DATABASE IF NOT EXISTS `planetwar`;
USE `planetwar`;

CREATE TABLE IF NOT EXISTS `Account` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `username` VARCHAR(255) NOT NULL,
  `name` VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS `Bot` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `botname` VARCHAR(255) NOT NULL,
  `idAccount` INT NOT NULL,
  `isdefault` TINYINT(1) NOT NULL DEFAULT 0,
  `botpath` VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS `Map` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `mapname` VARCHAR(255) NOT NULL,
  `mappath` VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS `match` (
  `id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `numbot` INT NOT NULL,
  `botlist` TEXT NOT NULL,
  `botwin` INT NULL DEFAULT NULL,
  `mapid` VARCHAR(32) NOT NULL,
  `logfile` VARCHAR(255) NOT NULL,
  `inprogress` VARCHAR(8) NOT NULL DEFAULT '0',
  `livelog` TEXT NOT NULL DEFAULT '',
  `liveturn` VARCHAR(16) NOT NULL DEFAULT '0',
  `starttime` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
