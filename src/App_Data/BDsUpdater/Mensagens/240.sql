-- 240 (class settings): the regular school year's terms, the term under way and which terms' marks the portal publishes.
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P1DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P1DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P1Intercalar timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P2DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P2DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P2Intercalar timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P3DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P3DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P3Intercalar timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PeriodoActivo int NOT NULL DEFAULT 1;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PublicarNotas1P boolean NOT NULL DEFAULT false;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PublicarNotas2P boolean NOT NULL DEFAULT false;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PublicarNotas3P boolean NOT NULL DEFAULT false;
