CREATE TABLE IF NOT EXISTS Escola (Pk_Escola serial PRIMARY KEY, NomeImpressao varchar(200), Morada varchar(300), Telefone varchar(30), Telemovel varchar(30),
  Email varchar(200), Fax varchar(30), Nif varchar(20), CodigoEscola varchar(20), Fk_CodigoPostal int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS IdentAluno (Pk_IdentAluno serial PRIMARY KEY, NumeroProcesso int NOT NULL, Nome varchar(200), Nascimento timestamp, Fotografia bytea);
CREATE TABLE IF NOT EXISTS ModelPersistence (Chave varchar(100) PRIMARY KEY, Valor text);
CREATE TABLE IF NOT EXISTS Politica (Pk_Politica serial PRIMARY KEY, Tipo int NOT NULL UNIQUE, LinkExterno boolean NOT NULL DEFAULT false, URLExterno varchar(500),
  DocumentoHTML text, DisponivelConsulta boolean NOT NULL DEFAULT false);
CREATE TABLE IF NOT EXISTS TentativasFalhadas (Login varchar(200) PRIMARY KEY, Tentativas int NOT NULL, UltimaFalha timestamp NOT NULL);
CREATE TABLE IF NOT EXISTS LoginSuspeito (Login varchar(200) PRIMARY KEY, Falhas int NOT NULL);
CREATE TABLE IF NOT EXISTS CredencialAluno (Fk_IdentAluno int PRIMARY KEY, Login varchar(200) NOT NULL, Password varchar(64) NOT NULL, AlteradoEm timestamp, AlteradoIP varchar(50));
CREATE TABLE IF NOT EXISTS LogAcessoConsulta (Pk_LogAcessoConsulta serial PRIMARY KEY, Accao varchar(10), Fk_IdentAluno int, UserName varchar(200), Utilizador varchar(200),
  IP varchar(50), Tipo varchar(100), Data timestamp);
CREATE TABLE IF NOT EXISTS RegistoFalhaEntradaConsulta (Pk_RegistoFalha serial PRIMARY KEY, Sessao varchar(200), IP varchar(50), Data timestamp);
CREATE TABLE IF NOT EXISTS SessaoAlunos (Pk_Sessao serial PRIMARY KEY, Fk_Utilizador int, UserName varchar(200), IP varchar(50), Aplicacao varchar(50),
  Persistente boolean, Inicio timestamp, Fim timestamp);
