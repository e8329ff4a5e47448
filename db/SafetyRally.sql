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
-- Alerts and anomalies (src/DALAlertas.cs, src/DALAlertasProva.cs, src/DALAlertasRecebidos.cs,
-- src/Anomalias)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[Alertas] (
    [Valor] varchar(50) NOT NULL,
    [protocoloID] int NOT NULL,
    [Descricao] varchar(100) NULL,
    [Prioridade] smallint NULL,
    [Som] varchar(100) NULL,
    CONSTRAINT [PK_Alertas] PRIMARY KEY ([Valor], [protocoloID])
);
GO
CREATE TABLE [dbo].[AlertasProva] (
    [ProvaID] int NOT NULL,
    [SafetyBoxID] int NOT NULL,
    [Valor] varchar(50) NOT NULL,
    [ProtocoloID] int NULL,
    [Activo] bit NULL,
    CONSTRAINT [PK_AlertasProva] PRIMARY KEY ([ProvaID], [SafetyBoxID], [Valor])
);
GO
CREATE TABLE [dbo].[AnomaliaParagem] (
    [anomaliaparagemid] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [provaid] int NULL,
    [etapaid] int NULL,
    [veiculoid] int NULL,
    [dataparagem] datetime NULL,
    [latitude] float NULL,
    [longitude] float NULL,
    [observacoes] varchar(500) NULL,
    [dataimpressao] datetime NULL
);
GO

-- GPS positions (also needed by the GPS area, src/Rotas/DALRotaGPS.cs)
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

-- SMS positions (also needed by the GPS area, src/Rotas/DALRotaSMS.cs)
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
CREATE PROCEDURE [dbo].[InserirAlertas]
    @Valor varchar(50),
    @ProtocoloID int,
    @Descricao varchar(100),
    @Prioridade int,
    @Som varchar(100)
AS
BEGIN
    INSERT INTO [Alertas] ([Valor], [protocoloID], [Descricao], [Prioridade], [Som])
    VALUES (@Valor, @ProtocoloID, @Descricao, @Prioridade, @Som);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarAlertas]
    @Valor varchar(50),
    @ProtocoloID int
AS
BEGIN
    DELETE FROM [Alertas] WHERE [Valor] = @Valor AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarAlertas]
    @Valor varchar(50),
    @ProtocoloID int,
    @Descricao varchar(100),
    @Prioridade int,
    @Som varchar(100)
AS
BEGIN
    UPDATE [Alertas] SET [Descricao] = @Descricao, [Prioridade] = @Prioridade, [Som] = @Som
    WHERE [Valor] = @Valor AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirAlertasProva]
    @ProvaID int,
    @SafetyBoxID int,
    @Valor varchar(50),
    @ProtocoloID int,
    @Activo bit
AS
BEGIN
    INSERT INTO [AlertasProva] ([ProvaID], [SafetyBoxID], [Valor], [ProtocoloID], [Activo])
    VALUES (@ProvaID, @SafetyBoxID, @Valor, @ProtocoloID, @Activo);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarAlertasProva]
    @ProvaID int,
    @SafetyBoxID int,
    @Valor varchar(50),
    @ProtocoloID int
AS
BEGIN
    DELETE FROM [AlertasProva]
    WHERE [ProvaID] = @ProvaID AND [SafetyBoxID] = @SafetyBoxID AND [Valor] = @Valor AND [ProtocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarAlertasProva]
    @ProvaID int,
    @SafetyBoxID int,
    @Valor varchar(50),
    @ProtocoloID int,
    @Activo bit
AS
BEGIN
    UPDATE [AlertasProva] SET [ProtocoloID] = @ProtocoloID, [Activo] = @Activo
    WHERE [ProvaID] = @ProvaID AND [SafetyBoxID] = @SafetyBoxID AND [Valor] = @Valor;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirAnomaliaParagem]
    @ProvaID int,
    @EtapaID int,
    @VeiculoID int,
    @dataParagem datetime,
    @latitude float,
    @longitude float,
    @observacoes varchar(500),
    @dataImpressao datetime,
    @DBID int OUTPUT
AS
BEGIN
    INSERT INTO [AnomaliaParagem] ([provaid], [etapaid], [veiculoid], [dataparagem], [latitude], [longitude], [observacoes], [dataimpressao])
    VALUES (@ProvaID, @EtapaID, @VeiculoID, @dataParagem, @latitude, @longitude, @observacoes, @dataImpressao);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @DBID = SCOPE_IDENTITY();
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ApagarAnomaliaParagem]
    @AnomaliaParagemID int,
    @ProvaID int,
    @EtapaID int
AS
BEGIN
    DELETE FROM [AnomaliaParagem]
    WHERE [anomaliaparagemid] = @AnomaliaParagemID AND [provaid] = @ProvaID AND [etapaid] = @EtapaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarAnomaliaParagem]
    @AnomaliaParagemID int,
    @ProvaID int,
    @EtapaID int,
    @VeiculoID int,
    @dataParagem datetime,
    @latitude float,
    @longitude float,
    @observacoes varchar(500),
    @dataImpressao datetime
AS
BEGIN
    UPDATE [AnomaliaParagem] SET [provaid] = @ProvaID, [etapaid] = @EtapaID, [veiculoid] = @VeiculoID,
        [dataparagem] = @dataParagem, [latitude] = @latitude, [longitude] = @longitude,
        [observacoes] = @observacoes, [dataimpressao] = @dataImpressao
    WHERE [anomaliaparagemid] = @AnomaliaParagemID;
    RETURN @@ROWCOUNT;
END
GO

-- The latest alert received from each vehicle in each race stage: an SMS position whose reason
-- (razaoSMSID) is an alert value armed for that race and safety box (AlertasProva.Activo = 1),
-- described by its Alertas row.
CREATE VIEW [dbo].[UltimosAlertas] AS
WITH [Recebidos] AS (
    SELECT r.[id], r.[veiculoID], r.[provaID], r.[etapaID], r.[data], r.[latitude], r.[longitude],
        r.[velocidade], r.[rumo], r.[altitude], r.[satelites], a.[Descricao], a.[Prioridade], a.[Som],
        p.[estadoParticipacaoID]
    FROM [RotaSMS] r
    JOIN [ParticipacaoProva] p ON p.[ProvaID] = r.[provaID] AND p.[VeiculoID] = r.[veiculoID]
    JOIN [AlertasProva] ap ON ap.[ProvaID] = r.[provaID] AND ap.[SafetyBoxID] = r.[safetyboxID]
        AND ap.[Valor] = CAST(r.[razaoSMSID] AS varchar(50)) AND ap.[Activo] = 1
    JOIN [Alertas] a ON a.[Valor] = ap.[Valor] AND a.[protocoloID] = ap.[ProtocoloID]
)
SELECT x.[id] AS [ID], x.[veiculoID] AS [VeiculoID], x.[provaID] AS [ProvaID], x.[etapaID] AS [EtapaID],
    x.[data], x.[latitude], x.[longitude], x.[velocidade], x.[rumo], x.[altitude], x.[satelites],
    x.[Descricao], x.[Prioridade], x.[Som], x.[estadoParticipacaoID]
FROM [Recebidos] x
WHERE NOT EXISTS (SELECT 1 FROM [Recebidos] y
    WHERE y.[provaID] = x.[provaID] AND y.[etapaID] = x.[etapaID] AND y.[veiculoID] = x.[veiculoID]
        AND (y.[data] > x.[data] OR (y.[data] = x.[data] AND y.[id] > x.[id])));
GO

-- Minutes since each participant's latest position (GPS or SMS) in its race, with the stage of that
-- position. A participant with no position yet has etapaID NULL and minutos -1.
CREATE VIEW [dbo].[TempoSemPosicao] AS
WITH [Posicoes] AS (
    SELECT [provaID], [etapaID], [veiculoID], [data] FROM [RotaGPS]
    UNION ALL
    SELECT [provaID], [etapaID], [veiculoID], [data] FROM [RotaSMS]
), [Ultimas] AS (
    SELECT [provaID], [veiculoID], MAX([data]) AS [data] FROM [Posicoes] GROUP BY [provaID], [veiculoID]
)
SELECT p.[ProvaID] AS [provaID],
    (SELECT TOP 1 x.[etapaID] FROM [Posicoes] x
     WHERE x.[provaID] = p.[ProvaID] AND x.[veiculoID] = p.[VeiculoID] ORDER BY x.[data] DESC) AS [etapaID],
    p.[VeiculoID] AS [veiculoid],
    ISNULL(DATEDIFF(minute, u.[data], GETDATE()), -1) AS [minutos],
    p.[estadoParticipacaoID] AS [estadoparticipacaoid]
FROM [ParticipacaoProva] p
LEFT JOIN [Ultimas] u ON u.[provaID] = p.[ProvaID] AND u.[veiculoID] = p.[VeiculoID];
GO

-- Participants whose latest position (GPS or SMS) in a race stage has speed 0: the time of that
-- position and how many positions in a row, since the last one with speed above 0, were stopped.
CREATE VIEW [dbo].[velocidadeZero] AS
WITH [Posicoes] AS (
    SELECT [provaID], [etapaID], [veiculoID], [data], [velocidade] FROM [RotaGPS]
    UNION ALL
    SELECT [provaID], [etapaID], [veiculoID], [data], [velocidade] FROM [RotaSMS]
), [Ultimas] AS (
    SELECT [provaID], [etapaID], [veiculoID], MAX([data]) AS [dataultimaposicao],
        MAX(CASE WHEN [velocidade] > 0 THEN [data] END) AS [dataultimomovimento]
    FROM [Posicoes] GROUP BY [provaID], [etapaID], [veiculoID]
)
SELECT u.[provaID], u.[etapaID] AS [etapaid], u.[veiculoID] AS [veiculoid], u.[dataultimaposicao],
    (SELECT COUNT(*) FROM [Posicoes] x
     WHERE x.[provaID] = u.[provaID] AND x.[etapaID] = u.[etapaID] AND x.[veiculoID] = u.[veiculoID]
        AND (u.[dataultimomovimento] IS NULL OR x.[data] > u.[dataultimomovimento])) AS [paragensconsecutivos],
    p.[estadoParticipacaoID] AS [estadoparticipacaoid]
FROM [Ultimas] u
JOIN [ParticipacaoProva] p ON p.[ProvaID] = u.[provaID] AND p.[VeiculoID] = u.[veiculoID]
WHERE u.[dataultimomovimento] IS NULL OR u.[dataultimomovimento] < u.[dataultimaposicao];
GO

-- Vehicles whose latest position (GPS or SMS) in a race stage came without a GPS fix (no
-- satellites), with the time of that position.
CREATE VIEW [dbo].[ultimasPosicoesSemGPS] AS
WITH [Posicoes] AS (
    SELECT [provaID], [etapaID], [veiculoID], [data], [satelites] FROM [RotaGPS]
    UNION ALL
    SELECT [provaID], [etapaID], [veiculoID], [data], [satelites] FROM [RotaSMS]
)
SELECT x.[provaID] AS [provaid], x.[etapaID] AS [etapaid], x.[veiculoID] AS [veiculoid], MAX(x.[data]) AS [data]
FROM [Posicoes] x
WHERE ISNULL(x.[satelites], 0) = 0
    AND NOT EXISTS (SELECT 1 FROM [Posicoes] y
        WHERE y.[provaID] = x.[provaID] AND y.[etapaID] = x.[etapaID] AND y.[veiculoID] = x.[veiculoID]
            AND y.[data] > x.[data])
GROUP BY x.[provaID], x.[etapaID], x.[veiculoID];
GO
