-- eSojka licence database: its tables and the stored procedures that Databaze calls.
-- Batches end with GO; TestDatabase.Create runs them without an initial catalog.
USE master
GO
IF DB_ID(N'eSojka') IS NOT NULL
	DROP DATABASE eSojka
GO
CREATE DATABASE eSojka
GO
USE eSojka
GO

CREATE TABLE Produkt (
	Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Produkt PRIMARY KEY,
	Nazev varchar(50) NOT NULL,
	Flags bit NOT NULL,
	KoeficientAutomatickeAktivace int NULL,
	OchrannyKod varchar(50) NULL,
	Poznamka varchar(255) NOT NULL
)
GO
CREATE TABLE Prodej (
	ProduktovyKlic bigint NOT NULL CONSTRAINT PK_Prodej PRIMARY KEY,
	DatumCas datetime NOT NULL,
	ProduktId int NOT NULL CONSTRAINT FK_Prodej_Produkt REFERENCES Produkt (Id),
	PocetLicenci int NOT NULL,
	Poznamka varchar(255) NOT NULL
)
GO
CREATE TABLE Aktivace (
	Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Aktivace PRIMARY KEY,
	DatumCas datetime NOT NULL,
	ProdejProduktovyKlic bigint NOT NULL CONSTRAINT FK_Aktivace_Prodej REFERENCES Prodej (ProduktovyKlic),
	HWKlic varchar(50) NOT NULL,
	AutomatickaAktivace bit NOT NULL,
	Uspech bit NOT NULL,
	Poznamka varchar(255) NOT NULL
)
GO
CREATE TABLE Vlastnost (
	Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Vlastnost PRIMARY KEY,
	ProduktId int NOT NULL CONSTRAINT FK_Vlastnost_Produkt REFERENCES Produkt (Id),
	Nazev varchar(50) NOT NULL,
	Hodnota int NOT NULL
)
GO
CREATE TABLE ProdejVlastnost (
	ProduktovyKlic bigint NOT NULL CONSTRAINT FK_ProdejVlastnost_Prodej REFERENCES Prodej (ProduktovyKlic),
	VlastnostId int NOT NULL CONSTRAINT FK_ProdejVlastnost_Vlastnost REFERENCES Vlastnost (Id),
	CONSTRAINT PK_ProdejVlastnost PRIMARY KEY (ProduktovyKlic, VlastnostId)
)
GO
CREATE TABLE Log (
	Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_Log PRIMARY KEY,
	DatumCas datetime NOT NULL,
	Popis varchar(1000) NOT NULL
)
GO

-- Produkt
CREATE PROCEDURE insertProdukt
	@Id int OUTPUT, @Nazev varchar(50), @Flags bit, @KoeficientAutomatickeAktivace int,
	@OchrannyKod varchar(50), @Poznamka varchar(255)
AS
	INSERT INTO Produkt (Nazev, Flags, KoeficientAutomatickeAktivace, OchrannyKod, Poznamka)
	VALUES (@Nazev, @Flags, @KoeficientAutomatickeAktivace, @OchrannyKod, @Poznamka)
	SET @Id = SCOPE_IDENTITY()
GO
CREATE PROCEDURE updateProdukt
	@Id int, @Nazev varchar(50), @Flags bit, @KoeficientAutomatickeAktivace int,
	@OchrannyKod varchar(50), @Poznamka varchar(255)
AS
	UPDATE Produkt SET Nazev = @Nazev, Flags = @Flags,
		KoeficientAutomatickeAktivace = @KoeficientAutomatickeAktivace,
		OchrannyKod = @OchrannyKod, Poznamka = @Poznamka
	WHERE Id = @Id
GO
CREATE PROCEDURE deleteProdukt @Id int
AS
	DELETE FROM Produkt WHERE Id = @Id
GO
CREATE PROCEDURE selectProdukt
AS
	SELECT Id, Nazev, Flags, KoeficientAutomatickeAktivace, OchrannyKod, Poznamka
	FROM Produkt ORDER BY Id
GO

-- Prodej
CREATE PROCEDURE insertProdej
	@ProduktovyKlic bigint, @DatumCas datetime, @ProduktId int, @PocetLicenci int, @Poznamka varchar(255)
AS
	INSERT INTO Prodej (ProduktovyKlic, DatumCas, ProduktId, PocetLicenci, Poznamka)
	VALUES (@ProduktovyKlic, @DatumCas, @ProduktId, @PocetLicenci, @Poznamka)
GO
CREATE PROCEDURE updateProdej
	@ProduktovyKlic bigint, @DatumCas datetime, @ProduktId int, @PocetLicenci int, @Poznamka varchar(255)
AS
	UPDATE Prodej SET DatumCas = @DatumCas, ProduktId = @ProduktId,
		PocetLicenci = @PocetLicenci, Poznamka = @Poznamka
	WHERE ProduktovyKlic = @ProduktovyKlic
GO
CREATE PROCEDURE deleteProdej @ProduktovyKlic bigint
AS
	DELETE FROM Prodej WHERE ProduktovyKlic = @ProduktovyKlic
GO
CREATE PROCEDURE selectProdej @ProduktovyKlic bigint = NULL, @ProduktId int = NULL
AS
	SELECT p.ProduktovyKlic, p.DatumCas, p.ProduktId, p.PocetLicenci, p.Poznamka, d.Nazev AS ProduktNazev
	FROM Prodej p JOIN Produkt d ON d.Id = p.ProduktId
	WHERE (@ProduktovyKlic IS NULL OR p.ProduktovyKlic = @ProduktovyKlic)
		AND (@ProduktId IS NULL OR p.ProduktId = @ProduktId)
	ORDER BY p.ProduktovyKlic
GO

-- Aktivace
CREATE PROCEDURE insertAktivace
	@Id int OUTPUT, @ProdejProduktovyKlic bigint, @HWKlic varchar(50),
	@AutomatickaAktivace bit, @Uspech bit, @Poznamka varchar(255)
AS
	INSERT INTO Aktivace (DatumCas, ProdejProduktovyKlic, HWKlic, AutomatickaAktivace, Uspech, Poznamka)
	VALUES (GETDATE(), @ProdejProduktovyKlic, @HWKlic, @AutomatickaAktivace, @Uspech, @Poznamka)
	SET @Id = SCOPE_IDENTITY()
GO
CREATE PROCEDURE selectAktivace @ProdejProduktovyKlic bigint = NULL
AS
	SELECT Id, DatumCas, ProdejProduktovyKlic, HWKlic, AutomatickaAktivace, Uspech, Poznamka
	FROM Aktivace
	WHERE @ProdejProduktovyKlic IS NULL OR ProdejProduktovyKlic = @ProdejProduktovyKlic
	ORDER BY Id
GO

-- Vlastnost
CREATE PROCEDURE insertVlastnost
	@Id int OUTPUT, @ProduktId int, @Nazev varchar(50), @Hodnota int
AS
	INSERT INTO Vlastnost (ProduktId, Nazev, Hodnota) VALUES (@ProduktId, @Nazev, @Hodnota)
	SET @Id = SCOPE_IDENTITY()
GO
CREATE PROCEDURE deleteVlastnost @Id int
AS
	DELETE FROM Vlastnost WHERE Id = @Id
GO
CREATE PROCEDURE selectVlastnost @ProduktId int
AS
	SELECT Id, ProduktId, Nazev, Hodnota FROM Vlastnost WHERE ProduktId = @ProduktId ORDER BY Id
GO
CREATE PROCEDURE selectProdejVlastnost @ProduktovyKlic bigint
AS
	SELECT v.Id, v.ProduktId, v.Nazev, v.Hodnota
	FROM ProdejVlastnost pv JOIN Vlastnost v ON v.Id = pv.VlastnostId
	WHERE pv.ProduktovyKlic = @ProduktovyKlic
	ORDER BY v.Id
GO
CREATE PROCEDURE insertProdejVlastnost @ProduktovyKlic bigint, @VlastnostId int
AS
	INSERT INTO ProdejVlastnost (ProduktovyKlic, VlastnostId) VALUES (@ProduktovyKlic, @VlastnostId)
GO
CREATE PROCEDURE deleteProdejVlastnost @ProduktovyKlic bigint, @VlastnostId int
AS
	DELETE FROM ProdejVlastnost WHERE ProduktovyKlic = @ProduktovyKlic AND VlastnostId = @VlastnostId
GO

-- Log
CREATE PROCEDURE insertLog @Popis varchar(1000)
AS
	INSERT INTO Log (DatumCas, Popis) VALUES (GETDATE(), @Popis)
GO

-- Pocty a licencni data
CREATE PROCEDURE getPocetProduktu @Pocet int OUTPUT
AS
	SELECT @Pocet = COUNT(*) FROM Produkt
GO
CREATE PROCEDURE getPocetProdeju @Pocet int OUTPUT
AS
	SELECT @Pocet = COUNT(*) FROM Prodej
GO
-- licencni data: bitovy soucet (OR) hodnot vlastnosti prodeje, 0 bez vlastnosti
CREATE PROCEDURE getLicencniData @ProduktovyKlic bigint, @LicencniData int OUTPUT
AS
	SET @LicencniData = 0
	SELECT @LicencniData = @LicencniData | v.Hodnota
	FROM ProdejVlastnost pv JOIN Vlastnost v ON v.Id = pv.VlastnostId
	WHERE pv.ProduktovyKlic = @ProduktovyKlic
GO
CREATE PROCEDURE getPocetLicenci @ProduktovyKlic bigint, @PocetLicenci int OUTPUT
AS
	SELECT @PocetLicenci = PocetLicenci FROM Prodej WHERE ProduktovyKlic = @ProduktovyKlic
GO
CREATE PROCEDURE getOchrannyKod @ProduktovyKlic bigint, @OchrannyKod varchar(50) OUTPUT
AS
	SELECT @OchrannyKod = d.OchrannyKod
	FROM Prodej p JOIN Produkt d ON d.Id = p.ProduktId
	WHERE p.ProduktovyKlic = @ProduktovyKlic
GO
CREATE PROCEDURE existujeProduktovyKlic @ProduktovyKlic bigint, @Existuje bit OUTPUT
AS
	SET @Existuje = CASE WHEN EXISTS (SELECT * FROM Prodej WHERE ProduktovyKlic = @ProduktovyKlic) THEN 1 ELSE 0 END
GO
