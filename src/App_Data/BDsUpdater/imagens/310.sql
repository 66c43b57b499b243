-- the submissions of enrolment renewals, with their receipt code and PDF proof.
CREATE TABLE IF NOT EXISTS LogRenovacaoMatricula (Pk_LogRenovacaoMatricula serial PRIMARY KEY);
ALTER TABLE LogRenovacaoMatricula ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE LogRenovacaoMatricula ADD COLUMN IF NOT EXISTS Fk_Renovacao int NOT NULL DEFAULT 0;
ALTER TABLE LogRenovacaoMatricula ADD COLUMN IF NOT EXISTS Codigo varchar(100);
ALTER TABLE LogRenovacaoMatricula ADD COLUMN IF NOT EXISTS Ficheiro bytea;
ALTER TABLE LogRenovacaoMatricula ADD COLUMN IF NOT EXISTS CreatedOn timestamp;
