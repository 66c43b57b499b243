CREATE TABLE IF NOT EXISTS Disciplina (Pk_Disciplina serial PRIMARY KEY);
ALTER TABLE Disciplina ADD COLUMN IF NOT EXISTS NomeExtenso varchar(300);
