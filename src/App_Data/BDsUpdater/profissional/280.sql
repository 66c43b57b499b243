-- 280 (Contacto): teachers' hours for guardians.
CREATE TABLE IF NOT EXISTS HorarioAtendimento (Pk_HorarioAtendimento serial PRIMARY KEY);
ALTER TABLE HorarioAtendimento ADD COLUMN IF NOT EXISTS Fk_Professor int NOT NULL DEFAULT 0;
ALTER TABLE HorarioAtendimento ADD COLUMN IF NOT EXISTS DiaSemana int NOT NULL DEFAULT 1;
ALTER TABLE HorarioAtendimento ADD COLUMN IF NOT EXISTS HoraInicio varchar(5);
ALTER TABLE HorarioAtendimento ADD COLUMN IF NOT EXISTS HoraFim varchar(5);
ALTER TABLE HorarioAtendimento ADD COLUMN IF NOT EXISTS Local varchar(200);
