-- 240 (class settings): a class's extra settings live in its Turma row (DadosExtra, one JSON object), not in a table of their own;
-- the regular school years are the Ident database's (AnoLectivo there).
ALTER TABLE Turma ADD COLUMN IF NOT EXISTS DadosExtra text;
DROP TABLE IF EXISTS DadosExtraTurma;
DROP TABLE IF EXISTS AnoLectivo;
CREATE TABLE IF NOT EXISTS Configuracao (Pk_Configuracao serial PRIMARY KEY);
ALTER TABLE Configuracao ADD COLUMN IF NOT EXISTS PDAsPriCicloPorDisciplina boolean NOT NULL DEFAULT false;
