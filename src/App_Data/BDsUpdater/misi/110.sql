-- MISI names of districts, municipalities and parishes.
CREATE TABLE IF NOT EXISTS Distritos_Misi (Pk_Distritos_Misi serial PRIMARY KEY);
ALTER TABLE Distritos_Misi ADD COLUMN IF NOT EXISTS Distrito varchar(100);
CREATE TABLE IF NOT EXISTS Concelhos_Misi (Pk_Concelhos_Misi serial PRIMARY KEY);
ALTER TABLE Concelhos_Misi ADD COLUMN IF NOT EXISTS Concelho varchar(100);
CREATE TABLE IF NOT EXISTS Freguesias_Misi (Pk_Freguesias_Misi serial PRIMARY KEY);
ALTER TABLE Freguesias_Misi ADD COLUMN IF NOT EXISTS Freguesia varchar(100);
