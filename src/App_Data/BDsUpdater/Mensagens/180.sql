ALTER TABLE Escola ADD COLUMN IF NOT EXISTS LocalidadeImpressao varchar(100);
