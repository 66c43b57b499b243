CREATE TABLE IF NOT EXISTS T_Codigos_Postais (Pk_CodigoPostal serial PRIMARY KEY, Codigo varchar(4), CP3 varchar(3), Localidade varchar(100));
