-- 230 (DadosAplicacao): the school years of recurrent education and the active one.
CREATE TABLE IF NOT EXISTS AnoLectivo (Pk_AnoLectivo serial PRIMARY KEY);
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS Ano int;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS AnoLectivo varchar(20);
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS Activo boolean NOT NULL DEFAULT false;
