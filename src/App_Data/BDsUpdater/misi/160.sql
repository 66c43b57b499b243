ALTER TABLE Freguesias_Misi ADD COLUMN IF NOT EXISTS Freguesia varchar(200);
