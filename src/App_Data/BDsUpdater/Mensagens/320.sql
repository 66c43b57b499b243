-- 320 (reports): a teaching level's code (PreEscolar, PrimeiroCiclo, SegundoCiclo, TerceiroCiclo, Secundario) decides a report's layout.
CREATE TABLE IF NOT EXISTS NivelEnsino (Pk_NivelEnsino serial PRIMARY KEY);
ALTER TABLE NivelEnsino ADD COLUMN IF NOT EXISTS Codigo varchar(50);
