-- 300 (Habilitacoes): a concluded course's record (by its last enrolment), the student's final mark in a subject and its date
-- (LinhaMatricula), and the school year Portaria 235-A/2018 applies from.
CREATE TABLE IF NOT EXISTS Habilitacao (Pk_Habilitacao serial PRIMARY KEY);
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS Pap int NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS Fct int NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS Mcd numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS Mcd_DecLei139 numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS MediaCurso numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS MediaCurso_DecLei139 numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS MediaAcessoES numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS MediaAcessoES_DecLei139 numeric NOT NULL DEFAULT 0;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS AnoLectivoConclusao varchar(10);
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS DataCartaCurso timestamp;
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS TermoLivro varchar(20);
ALTER TABLE Habilitacao ADD COLUMN IF NOT EXISTS TermoFolha varchar(20);
CREATE TABLE IF NOT EXISTS LinhaMatricula (Pk_LinhaMatricula serial PRIMARY KEY);
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS ClassificacaoFinal int NOT NULL DEFAULT 0;
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS Data timestamp;
CREATE TABLE IF NOT EXISTS Configuracao (Pk_Configuracao serial PRIMARY KEY);
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS AnoLetivoPortaria235 int NOT NULL DEFAULT 2018;
