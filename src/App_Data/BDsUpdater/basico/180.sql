CREATE TABLE IF NOT EXISTS Disciplina (Pk_Disciplina serial PRIMARY KEY);
ALTER TABLE Disciplina ADD COLUMN IF NOT EXISTS Nome varchar(200);
ALTER TABLE Disciplina ADD COLUMN IF NOT EXISTS Ordem int NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS AvaliacaoDisciplina (Pk_AvaliacaoDisciplina serial PRIMARY KEY);
ALTER TABLE AvaliacaoDisciplina ADD COLUMN IF NOT EXISTS Fk_Matricula int;
ALTER TABLE AvaliacaoDisciplina ADD COLUMN IF NOT EXISTS Fk_Disciplina int;
ALTER TABLE AvaliacaoDisciplina ADD COLUMN IF NOT EXISTS Periodo int;
ALTER TABLE AvaliacaoDisciplina ADD COLUMN IF NOT EXISTS Intercalar boolean NOT NULL DEFAULT false;
ALTER TABLE AvaliacaoDisciplina ADD COLUMN IF NOT EXISTS Classificacao varchar(50);
