-- 250 (single sign-on): the system log, the MISI code of each school of the group.
CREATE TABLE IF NOT EXISTS Log (Pk_Log serial PRIMARY KEY);
ALTER TABLE Log ADD COLUMN IF NOT EXISTS Utilizador varchar(200);
ALTER TABLE Log ADD COLUMN IF NOT EXISTS IP varchar(50);
ALTER TABLE Log ADD COLUMN IF NOT EXISTS Accao varchar(100);
ALTER TABLE Log ADD COLUMN IF NOT EXISTS Descricao text;
ALTER TABLE Log ADD COLUMN IF NOT EXISTS Data timestamp;
CREATE TABLE IF NOT EXISTS Escola (Pk_Escola serial PRIMARY KEY);
ALTER TABLE Escola ADD COLUMN IF NOT EXISTS CodigoEscolaMISI varchar(20);
