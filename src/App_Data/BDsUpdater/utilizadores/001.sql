CREATE TABLE IF NOT EXISTS Utilizadores (Pk_Utilizador serial PRIMARY KEY, Email varchar(200) NOT NULL, Password varchar(64) NOT NULL, Fk_Professor int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS PermissoesAlunos (Fk_Utilizador int NOT NULL, Fk_IdentAluno int NOT NULL, Parentesco varchar(50), IsEE boolean NOT NULL DEFAULT false,
  PodeJustificarFaltas boolean NOT NULL DEFAULT false, PRIMARY KEY (Fk_Utilizador, Fk_IdentAluno));
CREATE TABLE IF NOT EXISTS MembershipUsers (UserName varchar(200) PRIMARY KEY, Password varchar(64) NOT NULL);
CREATE TABLE IF NOT EXISTS UsersInRoles (UserName varchar(200) NOT NULL, RoleName varchar(100) NOT NULL, PRIMARY KEY (UserName, RoleName));
