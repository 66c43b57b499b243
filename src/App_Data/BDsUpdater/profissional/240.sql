-- 240 (class settings): a class's extra settings live in its Turma row (DadosExtra, one JSON object), not in a table of their own.
ALTER TABLE Turma ADD COLUMN IF NOT EXISTS DadosExtra text;
DROP TABLE IF EXISTS DadosExtraTurma;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PeriodoActivo int NOT NULL DEFAULT 1;
