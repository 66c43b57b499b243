CREATE TABLE IF NOT EXISTS AnoLectivo (Pk_AnoLectivo serial PRIMARY KEY);
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS DisponivelConsulta boolean NOT NULL DEFAULT false;
