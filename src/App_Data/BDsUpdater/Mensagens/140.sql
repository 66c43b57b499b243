CREATE TABLE IF NOT EXISTS OrganizacaoPeriodo (Pk_OrganizacaoPeriodo serial PRIMARY KEY);
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Fk_Organizacao int;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Designacao varchar(100);
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Inicio timestamp;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Fim timestamp;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS PeriodoClassico int NOT NULL DEFAULT 0;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Intercalar boolean NOT NULL DEFAULT false;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS IdOrganizacaoPeriodoBase int NOT NULL DEFAULT 0;
ALTER TABLE OrganizacaoPeriodo ADD COLUMN IF NOT EXISTS Ordem int NOT NULL DEFAULT 0;
