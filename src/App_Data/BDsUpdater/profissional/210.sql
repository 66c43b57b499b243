-- 210 (Login): the absences of an enrolment, counted on the portal's student list.
CREATE TABLE IF NOT EXISTS Falta (Pk_Falta serial PRIMARY KEY);
ALTER TABLE Falta ADD COLUMN IF NOT EXISTS Fk_Matricula int NOT NULL DEFAULT 0;
ALTER TABLE Falta ADD COLUMN IF NOT EXISTS Data timestamp;
ALTER TABLE Falta ADD COLUMN IF NOT EXISTS Justificada boolean NOT NULL DEFAULT false;
