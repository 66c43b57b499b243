CREATE TABLE IF NOT EXISTS Escola (Pk_Escola serial PRIMARY KEY, NomeImpressao varchar(200), Morada varchar(300), Telefone varchar(30), Telemovel varchar(30),
  Email varchar(200), Fax varchar(30), Nif varchar(20), CodigoEscola varchar(20), Fk_CodigoPostal int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Configuracao (Pk_Configuracao serial PRIMARY KEY, Fk_Escola int NOT NULL, MostraLicencaNosRelatorios boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS Turma (Pk_Turma serial PRIMARY KEY, Designacao varchar(50), Fk_Ano int NOT NULL, AnoLectivo int NOT NULL, Fk_DirectorTurma int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Matricula (Pk_Matricula serial PRIMARY KEY, Fk_Aluno int NOT NULL, Fk_Turma int NOT NULL, AnoLectivo int NOT NULL, Fk_Situacao int NOT NULL DEFAULT 1,
  DataMatricula timestamp NOT NULL, Transita boolean NOT NULL DEFAULT false, Escalao varchar(10));
