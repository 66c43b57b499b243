-- 250 (single sign-on): the school of each class.
CREATE TABLE IF NOT EXISTS Turma (Pk_Turma serial PRIMARY KEY);
ALTER TABLE Turma ADD COLUMN IF NOT EXISTS Fk_Escola int NOT NULL DEFAULT 1;
