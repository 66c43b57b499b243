-- 290 (marks and assessment): the marks record of a subject line is the line itself.
CREATE OR REPLACE VIEW LinhaMatriculaNota AS SELECT Pk_LinhaMatricula AS Pk_LinhaMatriculaNota, Pk_LinhaMatricula AS Fk_LinhaMatricula FROM LinhaMatricula;
-- The clause given with a mark; parameter grades of interim assessments.
ALTER TABLE AvaliacaoPeriodo ADD COLUMN IF NOT EXISTS Alinea varchar(50);
ALTER TABLE ParametroAvaliacaoNota ADD COLUMN IF NOT EXISTS Intercalar boolean NOT NULL DEFAULT false;
ALTER TABLE ParametroAvaliacaoNota DROP CONSTRAINT IF EXISTS parametroavaliacaonota_pkey;
ALTER TABLE ParametroAvaliacaoNota ADD PRIMARY KEY (Fk_ParametroAvaliacao, Fk_Matricula, Periodo, Intercalar);
-- The final outcome's clause and the school's text for students admitted to exams.
ALTER TABLE Matricula ADD COLUMN IF NOT EXISTS Fk_AlineaAverbamento int NOT NULL DEFAULT 0;
ALTER TABLE Alinea ADD COLUMN IF NOT EXISTS Valor varchar(20);
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS AverbamentoFinalNovoAno varchar(200);
-- Each student's mark in a class's assessment (MarcacaoAvaliacao).
CREATE TABLE IF NOT EXISTS MarcacaoAvaliacaoNota (Pk_MarcacaoAvaliacaoNota serial PRIMARY KEY);
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Fk_MarcacaoAvaliacao int NOT NULL DEFAULT 0;
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Nota varchar(20);
-- The modules of a basic vocational course's subject and the marks of a subject line in them.
CREATE TABLE IF NOT EXISTS ModuloVocacional (Pk_ModuloVocacional serial PRIMARY KEY);
ALTER TABLE ModuloVocacional ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
ALTER TABLE ModuloVocacional ADD COLUMN IF NOT EXISTS Ordem int NOT NULL DEFAULT 0;
ALTER TABLE ModuloVocacional ADD COLUMN IF NOT EXISTS Designacao varchar(200);
CREATE TABLE IF NOT EXISTS ModuloVocacionalNota (Pk_ModuloVocacionalNota serial PRIMARY KEY);
ALTER TABLE ModuloVocacionalNota ADD COLUMN IF NOT EXISTS Fk_LinhaMatricula int NOT NULL DEFAULT 0;
ALTER TABLE ModuloVocacionalNota ADD COLUMN IF NOT EXISTS Fk_ModuloVocacional int NOT NULL DEFAULT 0;
ALTER TABLE ModuloVocacionalNota ADD COLUMN IF NOT EXISTS Nota varchar(20);
ALTER TABLE ModuloVocacionalNota ADD COLUMN IF NOT EXISTS DataNota timestamp;
-- National exams a secondary student sat (Ingresso: used as entrance exam), grades in points (0-200; -1 missed, -3 suspended).
CREATE TABLE IF NOT EXISTS ExameNacional (Pk_ExameNacional serial PRIMARY KEY);
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Fk_Aluno int NOT NULL DEFAULT 0;
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS AnoLectivo int NOT NULL DEFAULT 0;
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Exame varchar(200);
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Ingresso boolean NOT NULL DEFAULT false;
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Fase1 varchar(10);
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Fase1Reapreciacao varchar(10);
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Fase2 varchar(10);
ALTER TABLE ExameNacional ADD COLUMN IF NOT EXISTS Fase2Reapreciacao varchar(10);
-- Angolan term assessment of a subject: continuous (MAC), test (CPP), term grade (CT), final components (CAP, CPE, CF), absences.
CREATE TABLE IF NOT EXISTS AvaliacaoAngola (Pk_AvaliacaoAngola serial PRIMARY KEY);
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS Fk_GrupoOpcaoDisciplinar int NOT NULL DEFAULT 0;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS Componente varchar(100);
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS Trimestre int NOT NULL DEFAULT 0;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS MAC numeric;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS CPP numeric;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS CT varchar(20);
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS CAP numeric;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS CPE numeric;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS CF numeric;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS FJ int NOT NULL DEFAULT 0;
ALTER TABLE AvaliacaoAngola ADD COLUMN IF NOT EXISTS FI int NOT NULL DEFAULT 0;
-- The assessment (synthesis) of a student in an extra activity.
CREATE TABLE IF NOT EXISTS AtividadeExtraAvaliacao (Pk_AtividadeExtraAvaliacao serial PRIMARY KEY);
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS Fk_Aluno int NOT NULL DEFAULT 0;
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS AnoLectivo int NOT NULL DEFAULT 0;
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS Periodo int NOT NULL DEFAULT 0;
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS Atividade varchar(200);
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS Sintese text;
ALTER TABLE AtividadeExtraAvaliacao ADD COLUMN IF NOT EXISTS Data timestamp;
