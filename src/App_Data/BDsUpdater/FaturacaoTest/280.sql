-- 280 (Contacto): the billing database: which customer accounts bill each student, and the accounts' documents (debit, credit, amount still due).
CREATE TABLE IF NOT EXISTS ClienteAluno (Pk_ClienteAluno serial PRIMARY KEY);
ALTER TABLE ClienteAluno ADD COLUMN IF NOT EXISTS CodigoCliente varchar(20) NOT NULL DEFAULT '';
ALTER TABLE ClienteAluno ADD COLUMN IF NOT EXISTS Fk_Aluno int NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS Documento (IdDoc varchar(50) PRIMARY KEY);
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS CodigoCliente varchar(20) NOT NULL DEFAULT '';
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS TipoDoc varchar(10) NOT NULL DEFAULT '';
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS Documento varchar(50) NOT NULL DEFAULT '';
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS DataDoc date NOT NULL DEFAULT now();
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS Descricao varchar(300);
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS Debito numeric(12,2) NOT NULL DEFAULT 0;
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS Credito numeric(12,2) NOT NULL DEFAULT 0;
ALTER TABLE Documento ADD COLUMN IF NOT EXISTS Pendente numeric(12,2) NOT NULL DEFAULT 0;
