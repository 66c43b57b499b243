CREATE TABLE IF NOT EXISTS Freguesias_Misi (Pk_Freguesia serial PRIMARY KEY);
ALTER TABLE Freguesias_Misi ADD COLUMN IF NOT EXISTS Freguesia varchar(200);
