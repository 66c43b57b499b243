-- 240 (class settings): the recurrent school year's terms and the term under way.
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P1DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P1DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P2DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P2DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P3DataInicio timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS P3DataFim timestamp;
ALTER TABLE AnoLectivo ADD COLUMN IF NOT EXISTS PeriodoActivo int NOT NULL DEFAULT 1;
