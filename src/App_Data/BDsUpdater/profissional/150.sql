CREATE TABLE IF NOT EXISTS TurmaMomentoAvaliacao (Pk_TurmaMomentoAvaliacao serial PRIMARY KEY);
ALTER TABLE TurmaMomentoAvaliacao ADD COLUMN IF NOT EXISTS Fk_Turma int NOT NULL DEFAULT 0;
ALTER TABLE TurmaMomentoAvaliacao ADD COLUMN IF NOT EXISTS Fk_OrganizacaoPeriodo int NOT NULL DEFAULT 0;
ALTER TABLE TurmaMomentoAvaliacao ADD COLUMN IF NOT EXISTS Publicar boolean NOT NULL DEFAULT false;
