-- 230 (DadosAplicacao): the school year's name and the active year; lesson summaries and their files.
CREATE TABLE IF NOT EXISTS AnoLectivo (Pk_AnoLectivo serial PRIMARY KEY);
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS Ano int;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS AnoLectivo varchar(20);
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS Activo boolean NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS Sumario (Pk_Sumario serial PRIMARY KEY);
ALTER TABLE Sumario ADD COLUMN IF NOT EXISTS Fk_Turma int NOT NULL DEFAULT 0;
ALTER TABLE Sumario ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
ALTER TABLE Sumario ADD COLUMN IF NOT EXISTS Data timestamp;
CREATE TABLE IF NOT EXISTS SumarioAnexo (Pk_SumarioAnexo serial PRIMARY KEY);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Fk_Sumario int NOT NULL DEFAULT 0;
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Nome varchar(300);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Descricao varchar(500);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Ficheiro bytea;
