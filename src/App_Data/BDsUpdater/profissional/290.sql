-- 290 (marks and assessment of the vocational courses).
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS UsaObjetivosDeAvaliacao boolean NOT NULL DEFAULT false;
-- A student's enrolment in a subject (the line the module marks, syntheses and recovery exams belong to).
CREATE TABLE IF NOT EXISTS LinhaMatricula (Pk_LinhaMatricula serial PRIMARY KEY);
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE LinhaMatricula ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
-- Training components of the subjects; workplace-training (FCT) modules; module marks given by equivalence.
CREATE TABLE IF NOT EXISTS C_ComponenteFormacao (Pk_ComponenteFormacao serial PRIMARY KEY);
ALTER TABLE C_ComponenteFormacao ADD COLUMN IF NOT EXISTS Designacao varchar(200);
ALTER TABLE Disciplina ADD COLUMN IF NOT EXISTS Fk_ComponenteFormacao int NOT NULL DEFAULT 0;
ALTER TABLE Modulo ADD COLUMN IF NOT EXISTS FCT boolean NOT NULL DEFAULT false;
ALTER TABLE ModuloAvaliacao ADD COLUMN IF NOT EXISTS Equivalencia boolean NOT NULL DEFAULT false;
-- A subject synthesis also names the difficulties found and the strategies taken (Sintese holds the observations).
ALTER TABLE SinteseDisciplina ADD COLUMN IF NOT EXISTS Dificuldades text;
ALTER TABLE SinteseDisciplina ADD COLUMN IF NOT EXISTS Estrategias text;
-- Parameters of a subject: Tipo 3 a domain, Tipo 4 a parameter (of the domain Fk_Dominio).
ALTER TABLE ParametroAvaliacao ADD COLUMN IF NOT EXISTS Fk_Disciplina int NOT NULL DEFAULT 0;
ALTER TABLE ParametroAvaliacao ADD COLUMN IF NOT EXISTS Fk_Dominio int NOT NULL DEFAULT 0;
-- The competence domain a class's assessment (MarcacaoAvaliacao) assesses, and each student's mark in it.
ALTER TABLE MarcacaoAvaliacao ADD COLUMN IF NOT EXISTS Fk_Dominio int NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS MarcacaoAvaliacaoNota (Pk_MarcacaoAvaliacaoNota serial PRIMARY KEY);
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Fk_MarcacaoAvaliacao int NOT NULL DEFAULT 0;
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE MarcacaoAvaliacaoNota ADD COLUMN IF NOT EXISTS Nota varchar(20);
-- The competence domains of a course's assessment criteria (Transversal: common to every subject) and the instruments each uses.
CREATE TABLE IF NOT EXISTS DominiosParaCriteriosProfissional (Pk_DominiosParaCriteriosProfissional serial PRIMARY KEY);
ALTER TABLE DominiosParaCriteriosProfissional ADD COLUMN IF NOT EXISTS Fk_Curso int NOT NULL DEFAULT 0;
ALTER TABLE DominiosParaCriteriosProfissional ADD COLUMN IF NOT EXISTS Designacao varchar(200);
ALTER TABLE DominiosParaCriteriosProfissional ADD COLUMN IF NOT EXISTS Transversal boolean NOT NULL DEFAULT false;
CREATE TABLE IF NOT EXISTS CriterioInstrumento (Pk_CriterioInstrumento serial PRIMARY KEY);
ALTER TABLE CriterioInstrumento ADD COLUMN IF NOT EXISTS Fk_DominiosParaCriteriosProfissional int NOT NULL DEFAULT 0;
ALTER TABLE CriterioInstrumento ADD COLUMN IF NOT EXISTS Fk_Ano int NOT NULL DEFAULT 0;
ALTER TABLE CriterioInstrumento ADD COLUMN IF NOT EXISTS Instrumento varchar(200);
-- Recovery periods (épocas de recuperação) of a school year and the recovery exams students sign up for.
CREATE TABLE IF NOT EXISTS EpocaRecuperacao (Pk_EpocaRecuperacao serial PRIMARY KEY);
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS Fk_Escola int NOT NULL DEFAULT 1;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS AnoLectivo int NOT NULL DEFAULT 0;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS Nome varchar(200);
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS Activa boolean NOT NULL DEFAULT false;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS DataInicio timestamp;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS DataFim timestamp;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS MaximoDisciplinas int NOT NULL DEFAULT 0;
ALTER TABLE EpocaRecuperacao ADD COLUMN IF NOT EXISTS MaximoModulos int NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS ProvaRecuperacao (Pk_ProvaRecuperacao serial PRIMARY KEY);
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS Fk_EpocaRecuperacao int NOT NULL DEFAULT 0;
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS Fk_Aluno int NOT NULL DEFAULT 0;
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS Fk_LinhaMatriculaModulo int NOT NULL DEFAULT 0;
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS DataProva timestamp;
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS HoraProva varchar(10);
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS Sala varchar(50);
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS Utilizador varchar(200);
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS IP varchar(50);
ALTER TABLE ProvaRecuperacao ADD COLUMN IF NOT EXISTS DataInscricao timestamp;
-- Notices to the vocational school's staff.
CREATE TABLE IF NOT EXISTS Notificacao (Pk_Notificacao serial PRIMARY KEY);
ALTER TABLE Notificacao ADD COLUMN IF NOT EXISTS Data timestamp;
ALTER TABLE Notificacao ADD COLUMN IF NOT EXISTS Fk_Aluno int NOT NULL DEFAULT 0;
ALTER TABLE Notificacao ADD COLUMN IF NOT EXISTS AnoLectivo int NOT NULL DEFAULT 0;
ALTER TABLE Notificacao ADD COLUMN IF NOT EXISTS Assunto varchar(200);
ALTER TABLE Notificacao ADD COLUMN IF NOT EXISTS Texto text;
-- The curricular structure under the names the module statistics' SQL joins: each subject of a class (TurmaDisciplina) is its
-- own offer, distribution and matrix line; a student's module marks (ModuloAvaliacao) are the lines of its subject line.
CREATE OR REPLACE VIEW M_Matricula AS SELECT Pk_Matricula, Fk_Aluno, Fk_Turma FROM Matricula;
CREATE OR REPLACE VIEW M_OfertaCurricular AS SELECT Pk_TurmaDisciplina AS Pk_OfertaCurricular, Fk_Turma, Pk_TurmaDisciplina AS Fk_DistribuicaoCurricular FROM TurmaDisciplina;
CREATE OR REPLACE VIEW M_OfertaTurno AS SELECT Pk_TurmaDisciplina AS Pk_OfertaTurno, Pk_TurmaDisciplina AS Fk_OfertaCurricular FROM TurmaDisciplina;
CREATE OR REPLACE VIEW C_DistribuicaoCurricular AS SELECT Pk_TurmaDisciplina AS Pk_DistribuicaoCurricular, Pk_TurmaDisciplina AS Fk_MatrizCurricular FROM TurmaDisciplina;
CREATE OR REPLACE VIEW C_MatrizCurricular AS SELECT td.Pk_TurmaDisciplina AS Pk_MatrizCurricular, td.Fk_Disciplina, d.Fk_ComponenteFormacao, d.Ordem
  FROM TurmaDisciplina td JOIN Disciplina d ON d.Pk_Disciplina = td.Fk_Disciplina;
CREATE OR REPLACE VIEW C_Disciplina AS SELECT Pk_Disciplina, COALESCE(NomeExtenso, Designacao) AS NomeExtenso FROM Disciplina;
CREATE OR REPLACE VIEW M_LinhaMatricula AS SELECT l.Pk_LinhaMatricula, l.Fk_Matricula, td.Pk_TurmaDisciplina AS Fk_OfertaTurno
  FROM LinhaMatricula l JOIN Matricula m ON m.Pk_Matricula = l.Fk_Matricula JOIN TurmaDisciplina td ON td.Fk_Turma = m.Fk_Turma AND td.Fk_Disciplina = l.Fk_Disciplina;
CREATE OR REPLACE VIEW M_LinhaMatriculaModulo AS SELECT a.Pk_ModuloAvaliacao AS Pk_LinhaMatriculaModulo, l.Pk_LinhaMatricula AS Fk_LinhaMatricula, a.Fk_Modulo,
  CASE WHEN a.Nota ~ '^[0-9]+([.,][0-9]+)?$' THEN replace(a.Nota, ',', '.')::float8 ELSE 0 END AS Nota, a.Data AS DataNota
  FROM ModuloAvaliacao a JOIN Modulo mo ON mo.Pk_Modulo = a.Fk_Modulo JOIN LinhaMatricula l ON l.Fk_Matricula = a.Fk_Matricula AND l.Fk_Disciplina = mo.Fk_Disciplina;
-- SQL Server joins text with +.
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
    CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END $$;
