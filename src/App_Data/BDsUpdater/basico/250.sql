-- 250 (single sign-on): the SIGE address and the school of each class.
CREATE TABLE IF NOT EXISTS Configuracao (Pk_Configuracao serial PRIMARY KEY);
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS URLSige varchar(300);
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS EndPointInovarSIGE varchar(300);
CREATE TABLE IF NOT EXISTS Turma (Pk_Turma serial PRIMARY KEY);
ALTER TABLE Turma ADD COLUMN IF NOT EXISTS Fk_Escola int NOT NULL DEFAULT 1;
