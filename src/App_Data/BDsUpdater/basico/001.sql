CREATE TABLE IF NOT EXISTS Turma (Pk_Turma serial PRIMARY KEY, Designacao varchar(50), Fk_Ano int NOT NULL, AnoLectivo int NOT NULL, Fk_DirectorTurma int NOT NULL DEFAULT 0,
  Vocacional boolean NOT NULL DEFAULT false, CEF boolean NOT NULL DEFAULT false, OfertaFluencia boolean NOT NULL DEFAULT false,
  OfertaQualquerTipo boolean NOT NULL DEFAULT false, CATL boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS Matricula (Pk_Matricula serial PRIMARY KEY, Fk_Aluno int NOT NULL, Fk_Turma int NOT NULL, AnoLectivo int NOT NULL, Fk_Situacao int NOT NULL DEFAULT 1,
  DataMatricula timestamp NOT NULL, Transita boolean NOT NULL DEFAULT false, Escalao varchar(10));
CREATE TABLE IF NOT EXISTS ParametroAvaliacao (Pk_ParametroAvaliacao serial PRIMARY KEY, Descricao varchar(200), Tipo int NOT NULL, Fk_Disciplina int NOT NULL DEFAULT 0,
  Fk_Turma int NOT NULL DEFAULT 0, Ordem int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ParametroAvaliacaoNota (Fk_ParametroAvaliacao int NOT NULL, Fk_Matricula int NOT NULL, Periodo int NOT NULL, NotaDescricao varchar(100),
  PRIMARY KEY (Fk_ParametroAvaliacao, Fk_Matricula, Periodo));
