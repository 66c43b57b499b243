-- 270 (the student's school days): the kinds of absence (InovarServices.Enumeracoes.TipoFalta) and their descriptions.
CREATE TABLE IF NOT EXISTS TipoFalta (Pk_TipoFalta int PRIMARY KEY);
ALTER TABLE TipoFalta ADD COLUMN IF NOT EXISTS Descricao varchar(100);
INSERT INTO TipoFalta (Pk_TipoFalta, Descricao) VALUES (1, 'Falta de presença'), (2, 'Falta de material'), (3, 'Participação disciplinar'),
  (4, 'Falta de pontualidade'), (5, 'Falta de trabalho de casa'), (6, 'Troca de disciplina'), (7, 'Outra')
  ON CONFLICT (Pk_TipoFalta) DO NOTHING;
