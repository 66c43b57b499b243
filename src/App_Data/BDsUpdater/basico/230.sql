-- 230 (DadosAplicacao): files attached to lesson summaries.
CREATE TABLE IF NOT EXISTS SumarioAnexo (Pk_SumarioAnexo serial PRIMARY KEY);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Fk_Sumario int NOT NULL DEFAULT 0;
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Nome varchar(300);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Descricao varchar(500);
ALTER TABLE SumarioAnexo ADD COLUMN IF NOT EXISTS Ficheiro bytea;
