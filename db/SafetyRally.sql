-- SafetyRally: the tables and stored procedures the data access layer (src/) calls.
-- Run inside the SafetyRally database; batches are separated by GO lines.
-- Every procedure returns 1 when it did its work and 0 when no row matched.

-- ---------------------------------------------------------------------------------------------
-- Error messages (src/Utils/MensagemErro.cs)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[MensagemErro] (
    [erroID] int NOT NULL,
    [NacionalidadeID] int NOT NULL,
    [mensagem] varchar(500) NOT NULL,
    CONSTRAINT [PK_MensagemErro] PRIMARY KEY ([erroID], [NacionalidadeID])
);
GO
INSERT INTO [dbo].[MensagemErro] ([erroID], [NacionalidadeID], [mensagem]) VALUES
    (515, 1, 'Falta um valor obrigatório.'),
    (547, 1, 'O registo está relacionado com outros registos.'),
    (2627, 1, 'Já existe um registo com esta chave.');
GO

-- ---------------------------------------------------------------------------------------------
-- Races and participations (src/Provas/DALProva.cs, src/Provas/DALParticipacoesProva.cs)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[Prova] (
    [provaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nome] varchar(100) NULL,
    [localizacao] varchar(100) NULL,
    [gmt] int NULL,
    [organizadorID] int NULL,
    [grupoOperadorID] int NULL,
    [estadoProvaID] int NULL,
    [caucao] float NULL
);
GO
CREATE TABLE [dbo].[ParticipacaoProva] (
    [PilotoID] int NULL,
    [EquipaID] int NULL,
    [SafetyBoxID] int NULL,
    [VeiculoID] int NOT NULL,
    [ProvaID] int NOT NULL,
    [estadoParticipacaoID] int NULL,
    [DataLoggerID] int NULL,
    CONSTRAINT [PK_ParticipacaoProva] PRIMARY KEY ([ProvaID], [VeiculoID])
);
GO

-- ---------------------------------------------------------------------------------------------
-- Banks, cheques and deposits (src/Recibos)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[Banco] (
    [BancoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nome] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Cheque] (
    [ChequeID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [numero] varchar(50) NULL,
    [bancoID] int NULL REFERENCES [dbo].[Banco] ([BancoID]),
    [valor] float NULL,
    [titular] varchar(100) NULL,
    [data] datetime NULL,
    [dataEntrega] datetime NULL,
    [dataRecepcao] datetime NULL,
    [obs] varchar(500) NULL
);
GO
CREATE TABLE [dbo].[Caucao] (
    [CaucaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [provaID] int NULL,
    [veiculoID] int NOT NULL,
    [safetyBoxID] int NULL,
    [original] bit NULL,
    [data] datetime NULL,
    [valor] float NULL,
    [numerario] bit NULL,
    [chequeID] int NULL REFERENCES [dbo].[Cheque] ([ChequeID]),
    [contacto] varchar(100) NULL
);
GO
CREATE PROCEDURE [dbo].[InserirBanco]
    @nome varchar(100)
AS
BEGIN
    INSERT INTO [Banco] ([nome]) VALUES (@nome);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarBanco]
    @id int
AS
BEGIN
    DELETE FROM [Banco] WHERE [BancoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarBanco]
    @id int,
    @nome varchar(100)
AS
BEGIN
    UPDATE [Banco] SET [nome] = @nome WHERE [BancoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirCheque]
    @numero varchar(50),
    @bancoID int,
    @valor float,
    @titular varchar(100),
    @data datetime,
    @dataEntrega datetime,
    @dataRecepcao datetime,
    @obs varchar(500)
AS
BEGIN
    INSERT INTO [Cheque] ([numero], [bancoID], [valor], [titular], [data], [dataEntrega], [dataRecepcao], [obs])
    VALUES (@numero, @bancoID, @valor, @titular, @data, @dataEntrega, @dataRecepcao, @obs);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarCheque]
    @id int
AS
BEGIN
    DELETE FROM [Cheque] WHERE [ChequeID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarCheque]
    @id int,
    @numero varchar(50),
    @bancoID int,
    @valor float,
    @titular varchar(100),
    @data datetime,
    @dataEntrega datetime,
    @dataRecepcao datetime,
    @obs varchar(500)
AS
BEGIN
    UPDATE [Cheque] SET [numero] = @numero, [bancoID] = @bancoID, [valor] = @valor, [titular] = @titular,
        [data] = @data, [dataEntrega] = @dataEntrega, [dataRecepcao] = @dataRecepcao, [obs] = @obs
    WHERE [ChequeID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirCaucao]
    @provaID int,
    @veiculoID int,
    @safetyBoxID int,
    @original bit,
    @data datetime,
    @valor float,
    @numerario bit,
    @chequeID int,
    @contacto varchar(100),
    @ID int OUTPUT
AS
BEGIN
    INSERT INTO [Caucao] ([provaID], [veiculoID], [safetyBoxID], [original], [data], [valor], [numerario], [chequeID], [contacto])
    VALUES (@provaID, @veiculoID, @safetyBoxID, @original, @data, @valor, @numerario, @chequeID, @contacto);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[Apagarcaucao]
    @id int
AS
BEGIN
    DELETE FROM [Caucao] WHERE [CaucaoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarCaucao]
    @id int,
    @provaID int,
    @veiculoID int,
    @safetyBoxID int,
    @original bit,
    @data datetime,
    @valor float,
    @numerario bit,
    @chequeID int,
    @contacto varchar(100)
AS
BEGIN
    UPDATE [Caucao] SET [provaID] = @provaID, [veiculoID] = @veiculoID, [safetyBoxID] = @safetyBoxID,
        [original] = @original, [data] = @data, [valor] = @valor, [numerario] = @numerario,
        [chequeID] = @chequeID, [contacto] = @contacto
    WHERE [CaucaoID] = @id;
    RETURN @@ROWCOUNT;
END
GO

-- ---------------------------------------------------------------------------------------------
-- GPS and SMS positions, temporary positions, race import and clean-up
-- (src/Rotas/DALRotaGPS.cs, src/Rotas/DALRotaSMS.cs, src/Rotas/DALRotaSMSSimul.cs,
--  src/TempPositions.cs, src/DALDBManager.cs)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[RotaGPS] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [veiculoID] int NULL,
    [safetyboxID] int NULL,
    [provaID] int NULL,
    [etapaID] int NULL,
    [data] datetime NULL,
    [latitude] float NULL,
    [longitude] float NULL,
    [velocidade] int NULL,
    [rumo] int NULL,
    [altitude] float NULL,
    [satelites] int NULL,
    [inputs] int NULL,
    [outputs] int NULL,
    [customInput_1] int NULL,
    [customInput_2] int NULL,
    [logComunicacaoID] int NULL,
    [sensores] int NULL,
    [cobertura] bit NULL
);
GO
CREATE TABLE [dbo].[RotaSMS] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [veiculoID] int NULL,
    [safetyboxID] int NULL,
    [provaID] int NULL,
    [etapaID] int NULL,
    [data] datetime NULL,
    [latitude] float NULL,
    [longitude] float NULL,
    [velocidade] int NULL,
    [rumo] int NULL,
    [altitude] float NULL,
    [satelites] int NULL,
    [inputs] int NULL,
    [outputs] int NULL,
    [customInput_1] int NULL,
    [customInput_2] int NULL,
    [razaoSMSID] int NULL
);
GO
CREATE TABLE [dbo].[RotaSMSSimul] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [veiculoID] int NULL,
    [safetyboxID] int NULL,
    [provaID] int NULL,
    [etapaID] int NULL,
    [data] datetime NULL,
    [latitude] float NULL,
    [longitude] float NULL,
    [velocidade] int NULL,
    [rumo] int NULL,
    [altitude] float NULL,
    [satelites] int NULL,
    [inputs] int NULL,
    [outputs] int NULL,
    [customInput_1] int NULL,
    [customInput_2] int NULL,
    [razaoSMSID] int NULL
);
GO
CREATE TABLE [dbo].[PosicoesTemp] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [unitID] int NULL,
    [data] datetime NULL,
    [latitude] float NULL,
    [longitude] float NULL,
    [rumo] int NULL
);
GO

-- Route tables written by the race import (also needed by Rotas)
CREATE TABLE [dbo].[RotaRaw] (
    [provaID] int NOT NULL,
    [posicaoID] int NOT NULL,
    [data] datetime NULL,
    [longitude] float NULL,
    [latitude] float NULL,
    [velocidadeLevantamento] int NULL,
    [sensores] int NULL,
    [rumo] int NULL,
    [cobertura] bit NULL,
    [safetyid] int NULL,
    CONSTRAINT [PK_RotaRaw] PRIMARY KEY ([provaID], [posicaoID])
);
GO
CREATE TABLE [dbo].[RotaMain] (
    [provaID] int NOT NULL,
    [posicaoID] int NOT NULL,
    [data] datetime NULL,
    [longitude] float NULL,
    [latitude] float NULL,
    [velocidadeLevantamento] int NULL,
    [sensores] int NULL,
    [rumo] int NULL,
    [etapaID] int NOT NULL,
    [cobertura] bit NULL,
    CONSTRAINT [PK_RotaMain] PRIMARY KEY ([provaID], [etapaID], [posicaoID])
);
GO
CREATE TABLE [dbo].[Marco] (
    [provaid] int NOT NULL,
    [marcoid] int NOT NULL,
    [longitude] float NULL,
    [latitude] float NULL,
    [label] varchar(100) NULL,
    [grupoimagemid] int NULL,
    [etapaid] int NOT NULL,
    [zonaexcepcao] bit NULL,
    [raio] int NULL,
    [chk] bit NULL,
    CONSTRAINT [PK_Marco] PRIMARY KEY ([provaid], [etapaid], [marcoid])
);
GO
CREATE TABLE [dbo].[ZonaRadar] (
    [ZonaID] int NOT NULL,
    [ProvaID] int NOT NULL,
    [EtapaID] int NOT NULL,
    [zonaNome] varchar(100) NULL,
    [posicaoInicio] int NULL,
    [posicaoFim] int NULL,
    [velocidadeZona] int NULL,
    CONSTRAINT [PK_ZonaRadar] PRIMARY KEY ([ProvaID], [EtapaID], [ZonaID])
);
GO

-- Stages and route time windows, read by the GPS queries (also needed by Provas)
CREATE TABLE [dbo].[Etapa] (
    [ProvaID] int NOT NULL,
    [etapaID] int NOT NULL,
    [nome] varchar(100) NULL,
    [dataPrevista] datetime NULL,
    [dataInicio] datetime NULL,
    [estadoEtapaID] int NULL,
    CONSTRAINT [PK_Etapa] PRIMARY KEY ([ProvaID], [etapaID])
);
GO
CREATE TABLE [dbo].[LimitacaoHorasRota] (
    [provaid] int NULL,
    [etapaid] int NULL,
    [veiculoid] int NULL,
    [pilotoid] int NULL,
    [Seq] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [hini] datetime NULL,
    [hfim] datetime NULL
);
GO

-- Safety boxes, looked up by unit id (also needed by Dispositivos)
CREATE TABLE [dbo].[SafetyBox] (
    [dispositivoID] int NOT NULL PRIMARY KEY,
    [password] varchar(50) NULL,
    [UnirRota] bit NULL,
    [ProtocoloID] int NULL,
    [UnitID] varchar(50) NULL,
    [ApagarPosicoes] bit NULL,
    [baudrate] int NULL
);
GO

-- SIM cards of the devices, a box looked up by the number an SMS came from (also needed by Cartoes)
CREATE TABLE [dbo].[Cartao] (
    [cartaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [numero] varchar(50) NULL,
    [designacao] varchar(100) NULL,
    [pin] int NULL,
    [temPin] bit NULL,
    [estadoCartaoID] int NULL
);
GO
CREATE TABLE [dbo].[CartaoGrupo] (
    [dispositivoID] int NOT NULL,
    [grupoID] int NOT NULL,
    [cartaoID] int NULL,
    [listaID] int NULL,
    [protocoloID] int NULL,
    CONSTRAINT [PK_CartaoGrupo] PRIMARY KEY ([dispositivoID], [grupoID])
);
GO

-- The latest SMS position of each vehicle in each stage, with the vehicle's participation state
CREATE VIEW [dbo].[UltimasPosicoes] AS
SELECT R.[id], R.[veiculoID], R.[safetyboxID], R.[provaID], R.[etapaID], R.[data], R.[latitude], R.[longitude],
    R.[velocidade], R.[rumo], R.[altitude], R.[satelites], R.[inputs], R.[outputs], R.[customInput_1],
    R.[customInput_2], R.[razaoSMSID], P.[estadoParticipacaoID]
FROM [RotaSMS] R
INNER JOIN [ParticipacaoProva] P ON P.[ProvaID] = R.[provaID] AND P.[VeiculoID] = R.[veiculoID]
WHERE NOT EXISTS (
    SELECT 1 FROM [RotaSMS] N
    WHERE N.[provaID] = R.[provaID] AND N.[etapaID] = R.[etapaID] AND N.[veiculoID] = R.[veiculoID]
      AND (N.[data] > R.[data] OR (N.[data] = R.[data] AND N.[id] > R.[id])));
GO

-- The faulty GPS points of one vehicle in a stage and time window (stored times): points without
-- a fix (no satellites, or latitude and longitude both 0) and points that repeat the time of an
-- earlier point
CREATE FUNCTION [dbo].[Limpa_Rotas] (
    @provaID int,
    @etapaID int,
    @VeiculoID int,
    @DIni datetime,
    @DFim datetime
)
RETURNS TABLE
AS
RETURN (
    SELECT R.[id] FROM [RotaGPS] R
    WHERE R.[provaID] = @provaID AND R.[etapaID] = @etapaID AND R.[veiculoID] = @VeiculoID
      AND R.[data] >= @DIni AND R.[data] <= @DFim
      AND (R.[satelites] = 0 OR (R.[latitude] = 0 AND R.[longitude] = 0)
           OR EXISTS (SELECT 1 FROM [RotaGPS] D
                      WHERE D.[provaID] = R.[provaID] AND D.[etapaID] = R.[etapaID]
                        AND D.[veiculoID] = R.[veiculoID] AND D.[data] = R.[data] AND D.[id] < R.[id]))
);
GO

CREATE PROCEDURE [dbo].[InserirRotaGPS]
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @sensores int,
    @cobertura bit,
    @logComunicacaoID int
AS
BEGIN
    INSERT INTO [RotaGPS] ([veiculoID], [safetyboxID], [provaID], [etapaID], [data], [latitude], [longitude], [velocidade],
        [rumo], [altitude], [satelites], [inputs], [outputs], [customInput_1], [customInput_2], [logComunicacaoID], [sensores], [cobertura])
    VALUES (@veiculoID, @safetyboxID, @provaID, @etapaID, @data, @latitude, @longitude, @velocidade,
        @rumo, @altitude, @satelites, @inputs, @outputs, @customInput_1, @customInput_2, @logComunicacaoID, @sensores, @cobertura);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarRotaGPS]
    @id int,
    @veiculoID int,
    @provaID int
AS
BEGIN
    DELETE FROM [RotaGPS] WHERE [id] = @id AND [veiculoID] = @veiculoID AND [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarRotaGPS]
    @id int,
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @sensores int,
    @cobertura bit,
    @logComunicacaoID int
AS
BEGIN
    UPDATE [RotaGPS] SET [safetyboxID] = @safetyboxID, [etapaID] = @etapaID, [data] = @data, [latitude] = @latitude,
        [longitude] = @longitude, [velocidade] = @velocidade, [rumo] = @rumo, [altitude] = @altitude,
        [satelites] = @satelites, [inputs] = @inputs, [outputs] = @outputs, [customInput_1] = @customInput_1,
        [customInput_2] = @customInput_2, [logComunicacaoID] = @logComunicacaoID, [sensores] = @sensores,
        [cobertura] = @cobertura
    WHERE [id] = @id AND [veiculoID] = @veiculoID AND [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
-- Deletes the point only when it still carries the trigger time it was picked by.
CREATE PROCEDURE [dbo].[ApagarRotaGPSData]
    @id int,
    @veiculoID int,
    @provaID int,
    @data datetime
AS
BEGIN
    DELETE FROM [RotaGPS] WHERE [id] = @id AND [veiculoID] = @veiculoID AND [provaID] = @provaID AND [data] = @data;
    RETURN @@ROWCOUNT;
END
GO
-- The safety box of the race whose unit id is @unit; NULL when there is none.
CREATE PROCEDURE [dbo].[ObterSafetyBoxIDFromUnit]
    @provaID int,
    @unit varchar(50),
    @aux int OUTPUT
AS
BEGIN
    SET @aux = NULL;
    SELECT @aux = S.[dispositivoID] FROM [SafetyBox] S
    INNER JOIN [ParticipacaoProva] P ON P.[SafetyBoxID] = S.[dispositivoID]
    WHERE P.[ProvaID] = @provaID AND S.[UnitID] = @unit;
END
GO
-- The vehicle that carries the safety box in the race; NULL when there is none.
CREATE PROCEDURE [dbo].[ObterVeiculoIDFromSafetybox]
    @provaID int,
    @safetyboxid int,
    @aux int OUTPUT
AS
BEGIN
    SET @aux = NULL;
    SELECT @aux = [VeiculoID] FROM [ParticipacaoProva] WHERE [ProvaID] = @provaID AND [SafetyBoxID] = @safetyboxid;
END
GO
-- The safety box of the race whose SIM card number is @sender; NULL when there is none.
CREATE PROCEDURE [dbo].[ObterSafetyBoxIDFromSender]
    @provaID int,
    @sender varchar(50),
    @aux int OUTPUT
AS
BEGIN
    SET @aux = NULL;
    SELECT @aux = G.[dispositivoID] FROM [Cartao] C
    INNER JOIN [CartaoGrupo] G ON G.[cartaoID] = C.[cartaoID]
    INNER JOIN [ParticipacaoProva] P ON P.[SafetyBoxID] = G.[dispositivoID]
    WHERE P.[ProvaID] = @provaID AND C.[numero] = @sender;
END
GO
CREATE PROCEDURE [dbo].[InserirRotaSMS]
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @razaoSMSID int
AS
BEGIN
    INSERT INTO [RotaSMS] ([veiculoID], [safetyboxID], [provaID], [etapaID], [data], [latitude], [longitude], [velocidade],
        [rumo], [altitude], [satelites], [inputs], [outputs], [customInput_1], [customInput_2], [razaoSMSID])
    VALUES (@veiculoID, @safetyboxID, @provaID, @etapaID, @data, @latitude, @longitude, @velocidade,
        @rumo, @altitude, @satelites, @inputs, @outputs, @customInput_1, @customInput_2, @razaoSMSID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarRotaSMS]
    @id int,
    @veiculoID int,
    @provaID int
AS
BEGIN
    DELETE FROM [RotaSMS] WHERE [id] = @id AND [veiculoID] = @veiculoID AND [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarRotaSMS]
    @id int,
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @razaoSMSID int
AS
BEGIN
    UPDATE [RotaSMS] SET [veiculoID] = @veiculoID, [provaID] = @provaID, [safetyboxID] = @safetyboxID, [etapaID] = @etapaID,
        [data] = @data, [latitude] = @latitude, [longitude] = @longitude, [velocidade] = @velocidade, [rumo] = @rumo,
        [altitude] = @altitude, [satelites] = @satelites, [inputs] = @inputs, [outputs] = @outputs,
        [customInput_1] = @customInput_1, [customInput_2] = @customInput_2, [razaoSMSID] = @razaoSMSID
    WHERE [id] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirRotaSMSSimul]
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @razaoSMSID int
AS
BEGIN
    INSERT INTO [RotaSMSSimul] ([veiculoID], [safetyboxID], [provaID], [etapaID], [data], [latitude], [longitude], [velocidade],
        [rumo], [altitude], [satelites], [inputs], [outputs], [customInput_1], [customInput_2], [razaoSMSID])
    VALUES (@veiculoID, @safetyboxID, @provaID, @etapaID, @data, @latitude, @longitude, @velocidade,
        @rumo, @altitude, @satelites, @inputs, @outputs, @customInput_1, @customInput_2, @razaoSMSID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarRotaSMSSimul]
    @id int,
    @veiculoID int,
    @provaID int
AS
BEGIN
    DELETE FROM [RotaSMSSimul] WHERE [id] = @id AND [veiculoID] = @veiculoID AND [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarRotaSMSSimul]
    @id int,
    @veiculoID int,
    @provaID int,
    @safetyboxID int,
    @etapaID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @velocidade int,
    @rumo int,
    @altitude float,
    @satelites int,
    @inputs int,
    @outputs int,
    @customInput_1 int,
    @customInput_2 int,
    @razaoSMSID int
AS
BEGIN
    UPDATE [RotaSMSSimul] SET [veiculoID] = @veiculoID, [provaID] = @provaID, [safetyboxID] = @safetyboxID, [etapaID] = @etapaID,
        [data] = @data, [latitude] = @latitude, [longitude] = @longitude, [velocidade] = @velocidade, [rumo] = @rumo,
        [altitude] = @altitude, [satelites] = @satelites, [inputs] = @inputs, [outputs] = @outputs,
        [customInput_1] = @customInput_1, [customInput_2] = @customInput_2, [razaoSMSID] = @razaoSMSID
    WHERE [id] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirPosicoesTemp]
    @unitID int,
    @data datetime,
    @latitude float,
    @longitude float,
    @rumo int
AS
BEGIN
    INSERT INTO [PosicoesTemp] ([unitID], [data], [latitude], [longitude], [rumo])
    VALUES (@unitID, @data, @latitude, @longitude, @rumo);
    RETURN @@ROWCOUNT;
END
GO
