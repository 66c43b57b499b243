-- 320 (reports): one store per kind of data. A regular student's marks are AvaliacaoPeriodo rows (with their AvaliacaoDominio
-- rows); absences are Falta rows; a subject's name is Disciplina.Designacao; the clauses' legend is the Alinea rows of a year.
DROP TABLE IF EXISTS AvaliacaoDisciplina;
DROP TABLE IF EXISTS NotaPeriodo;
DROP TABLE IF EXISTS SinteseAluno;
DROP TABLE IF EXISTS SinteseEquipaPedagogica;
ALTER TABLE AvaliacaoDominio DROP COLUMN IF EXISTS Fk_AvaliacaoDisciplina;
ALTER TABLE AvaliacaoPeriodo DROP COLUMN IF EXISTS FaltasJustificadas;
ALTER TABLE AvaliacaoPeriodo DROP COLUMN IF EXISTS FaltasInjustificadas;
ALTER TABLE Configuracao DROP COLUMN IF EXISTS LegendaAlineas;
ALTER TABLE Disciplina DROP COLUMN IF EXISTS Nome;
-- School years and levels are the Ident database's (NomeAnoEscolar, NivelEnsino), guardians too (EncarregadoEducacao there).
DROP TABLE IF EXISTS NomeAnoEscolar;
DROP TABLE IF EXISTS NivelEnsino;
ALTER TABLE EncarregadoEducacao DROP COLUMN IF EXISTS CP4;
ALTER TABLE EncarregadoEducacao DROP COLUMN IF EXISTS CP3;
ALTER TABLE EncarregadoEducacao DROP COLUMN IF EXISTS Localidade;
DROP TABLE IF EXISTS Professor;
