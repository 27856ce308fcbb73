CREATE TABLE Empresa (
	EmpresaId bigint NOT NULL PRIMARY KEY,
	EmpresaRUC decimal(12,0) NOT NULL
);
CREATE TABLE Parametros (
	ParametroCode varchar(40) NOT NULL PRIMARY KEY,
	ParametroValor varchar NOT NULL
);
