-- what the portal's enrolment renewal saves beyond the form's columns (the vocational choice, who saved it and when).
CREATE TABLE IF NOT EXISTS RenovacaoMatricula (Pk_RenovacaoMatricula serial PRIMARY KEY);
ALTER TABLE RenovacaoMatricula ADD COLUMN IF NOT EXISTS EProfissional boolean NOT NULL DEFAULT false;
ALTER TABLE RenovacaoMatricula ADD COLUMN IF NOT EXISTS ModifiedBy varchar(200);
ALTER TABLE RenovacaoMatricula ADD COLUMN IF NOT EXISTS ModifiedOn timestamp;
