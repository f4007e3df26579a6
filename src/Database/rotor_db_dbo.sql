-- Base schema of the Rotor database: the tables as they stand before the first schema update (singular names).
-- Load it into an empty server (case-insensitive table names), then start the program: its
-- migrator (SubsonicMigrator<DBVersion> over the registered updates) brings it to the newest version.

CREATE DATABASE IF NOT EXISTS rotor_db_dbo DEFAULT CHARACTER SET utf8;
USE rotor_db_dbo;

-- One row per applied update (its class name). UpdateTo28_l adds the Id key after Comments.
CREATE TABLE DBVersions (
  Version VARCHAR(255) NOT NULL,
  Comments LONGTEXT NULL,
  CreatedOn DATETIME NOT NULL,
  PRIMARY KEY (Version)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE UserActions (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE AnalisysTemplate (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  DeviceModelName VARCHAR(255) NOT NULL,
  FileName VARCHAR(1024) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Biomaterial (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Channel (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ChannelSetting (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMethodic BIGINT(20) NOT NULL,
  ChannelName VARCHAR(255) NOT NULL,
  CalculationSettings LONGTEXT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ConfigurableParameter (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMethodic BIGINT(20) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  Designation VARCHAR(255) NOT NULL,
  Type INT(11) NOT NULL DEFAULT 0,
  IsSerieValue INT(11) NOT NULL DEFAULT 0,
  Value LONGTEXT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE DeviceModel (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;
-- The model of the device driver shipped in the program's Drivers folder (stubs/DeviceDriver); the program
-- initializes a model at start only when it has a row here and an active device (added under Administration).
INSERT INTO DeviceModel (Name) VALUES ('Stand-in PCR');

CREATE TABLE Device (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  IdModel BIGINT(20) NOT NULL,
  Status INT(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE DeviceTask (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdDevice BIGINT(20) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE DeviceTaskMethodic (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdTask BIGINT(20) NOT NULL,
  IdMethodic BIGINT(20) NOT NULL,
  IdSerie BIGINT(20) NULL,
  Status INT(11) NOT NULL DEFAULT 0,
  CreatedOn DATETIME NULL,
  CreatedBy VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE DeviceTaskMethodicPosition (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdTaskMethodic BIGINT(20) NOT NULL,
  IdSample BIGINT(20) NULL,
  IdReagent BIGINT(20) NULL,
  PositionNum INT(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE EnumerableValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdTest BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE FilterFunction (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NULL,
  Description VARCHAR(1024) NULL,
  DeviceModelName VARCHAR(255) NULL,
  ExePath VARCHAR(1024) NULL,
  ClassPath VARCHAR(1024) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE FilterFunctionParameter (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdFilterFunction BIGINT(20) NOT NULL,
  Name VARCHAR(255) NULL,
  Designation VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE FilterFunctionParameterValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdFilterFunctionParameter BIGINT(20) NOT NULL,
  IdMethodic BIGINT(20) NOT NULL,
  Value LONGTEXT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Graph (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE GraphComponent (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE GraphComponentValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdGraphComponent BIGINT(20) NOT NULL,
  IdDeviceTaskMethodic BIGINT(20) NOT NULL,
  Value LONGTEXT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixClauseColumn (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixClauseColumnThreasholdValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdConfigurableParameter BIGINT(20) NULL,
  IdResultFunctionParameter BIGINT(20) NULL,
  ThreasholdValue DOUBLE NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixClauseValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMatrixRecord BIGINT(20) NOT NULL,
  IdMatrixClauseColumn BIGINT(20) NOT NULL,
  IdAvailableValue BIGINT(20) NULL,
  ClauseValue VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixRecord (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMatrix BIGINT(20) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixResultColumn (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixResultValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMatrixRecord BIGINT(20) NOT NULL,
  IdMatrixResultColumn BIGINT(20) NOT NULL,
  IdAvailableValue BIGINT(20) NULL,
  TestValue VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MatrixSource (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMatrix BIGINT(20) NOT NULL,
  IdTest BIGINT(20) NULL,
  IdResultFunctionParameter BIGINT(20) NULL,
  DeviceResultName VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Methodic (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  ShortName VARCHAR(255) NOT NULL,
  Status INT(11) NOT NULL DEFAULT 0,
  Code VARCHAR(255) NOT NULL,
  Description VARCHAR(1024) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MethodicBiomaterial (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMethodic BIGINT(20) NOT NULL,
  IdBiomaterial BIGINT(20) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MethodicCompatibility (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  IdAnalisysTemplate BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE MethodicGroup (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Patient (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Info VARCHAR(255) NULL,
  AdditionalInfo VARCHAR(255) NULL,
  ExternalId VARCHAR(255) NULL,
  Birthday DATETIME NULL,
  Sex INT(11) NOT NULL DEFAULT 0,
  CreatedOn DATETIME NULL,
  ModifiedOn DATETIME NULL,
  CreatedBy VARCHAR(255) NULL,
  ModifiedBy VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ReactionMix (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMethodic BIGINT(20) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  Designation VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Reagent (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ReagentSerie (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Serie VARCHAR(255) NOT NULL,
  IdTaskMethodic BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Resource (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ResultCalculationFunction (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  FileName VARCHAR(1024) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ResultFunctionParameter (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  Designation VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ResultFunctionParameterValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdResultFunctionParameter BIGINT(20) NOT NULL,
  IdReagent BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ResultInterpretationMatrix (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255) NOT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE RunResult (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdReagent BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE RunResultSet (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Sample (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  Prefix VARCHAR(255) NULL,
  Number VARCHAR(255) NOT NULL,
  Suffix VARCHAR(255) NULL,
  IdPatient BIGINT(20) NULL,
  IdBiomaterial BIGINT(20) NOT NULL,
  SenderInfo VARCHAR(255) NULL,
  SenderOrganization VARCHAR(255) NULL,
  SamplingDate DATETIME NULL,
  CreatedOn DATETIME NULL,
  ModifiedOn DATETIME NULL,
  CreatedBy VARCHAR(255) NULL,
  ModifiedBy VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE SampleOrder (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdSample BIGINT(20) NOT NULL,
  IdMethodic BIGINT(20) NOT NULL,
  IdTaskMethodic BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE SampleResult (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdOrder BIGINT(20) NOT NULL,
  IdTask BIGINT(20) NOT NULL,
  ResultStatus INT(11) NOT NULL DEFAULT 0,
  CreatedOn DATETIME NULL,
  ModifiedOn DATETIME NULL,
  CreatedBy VARCHAR(255) NULL,
  ModifiedBy VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE SampleResultSet (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdResult BIGINT(20) NOT NULL,
  ResultValue VARCHAR(255) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE SerieValue (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdSerie BIGINT(20) NOT NULL,
  IdConfParam BIGINT(20) NOT NULL,
  Value LONGTEXT NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE Test (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdMatrix BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE `User` (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

-- The archive tables come from their entities (UpdateTo4_l), which no longer carry IdReagent; the
-- old reagent keys of UpdateTo7_l (dropped again by UpdateTo42_a/44_a/48_a) and the statistics view of
-- UpdateTo34_a still need that column, so it is there before the entity sync adds the rest.
CREATE TABLE ArchivedDeviceTaskMethodicPositions (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdReagent BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ArchivedRunResults (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdReagent BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

CREATE TABLE ArchivedResultFunctionParameterValues (
  Id BIGINT(20) NOT NULL AUTO_INCREMENT,
  IdReagent BIGINT(20) NULL,
  PRIMARY KEY (Id)
) ENGINE = InnoDB DEFAULT CHARSET = utf8;

-- The keys the updates drop by name (an index and its foreign key share the name).
ALTER TABLE ResultFunctionParameterValue ADD CONSTRAINT FK_ResultFunctionParameterValue_ResultFunctionParameter
  FOREIGN KEY (IdResultFunctionParameter) REFERENCES ResultFunctionParameter (Id);
ALTER TABLE ResultFunctionParameterValue ADD CONSTRAINT FK_ResultFunctionParameterValue_Reagent
  FOREIGN KEY (IdReagent) REFERENCES Reagent (Id);
ALTER TABLE Test ADD CONSTRAINT FK_Test_ResultInterpretationMatrix
  FOREIGN KEY (IdMatrix) REFERENCES ResultInterpretationMatrix (Id);
ALTER TABLE EnumerableValue ADD CONSTRAINT FK_EnumerableValue_Test
  FOREIGN KEY (IdTest) REFERENCES Test (Id);
ALTER TABLE DeviceTaskMethodicPosition ADD CONSTRAINT DeviceTaskMethodicPosition_Reagent_FK
  FOREIGN KEY (IdReagent) REFERENCES Reagent (Id);
ALTER TABLE RunResult ADD CONSTRAINT RunResult_Reagent_FK
  FOREIGN KEY (IdReagent) REFERENCES Reagent (Id);
ALTER TABLE ReagentSerie ADD CONSTRAINT ReagentSerie_DeviceTaskMethodic_FK
  FOREIGN KEY (IdTaskMethodic) REFERENCES DeviceTaskMethodic (Id);
