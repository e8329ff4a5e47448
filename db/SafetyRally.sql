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
-- SIM cards, operator groups and communication devices: data loggers, modems, safety boxes
-- (src/Cartoes, src/Dispositivos)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[EstadoCartao] (
    [estadoCartaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [estado] varchar(100) NULL,
    [observacoes] varchar(500) NULL
);
GO
-- numero is unique: InserirGamaCartoes counts only the numbers not already present.
CREATE TABLE [dbo].[Cartao] (
    [cartaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [numero] varchar(50) NULL UNIQUE,
    [designacao] varchar(100) NULL,
    [pin] int NULL,
    [temPin] bit NULL,
    [estadoCartaoID] int NULL
);
GO
CREATE TABLE [dbo].[GrupoOperador] (
    [grupoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL,
    [smsc] varchar(50) NULL,
    [indicativoID] int NULL
);
GO
CREATE TABLE [dbo].[Marca] (
    [marcaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[DispositivoComunicacao] (
    [dispositivoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL,
    [marcaID] int NULL,
    [activo] bit NOT NULL DEFAULT 1
);
GO
CREATE TABLE [dbo].[DataLogger] (
    [dispositivoID] int NOT NULL PRIMARY KEY,
    [ProtocoloID] int NULL
);
GO
-- imei is unique: GetActiveModems keys its dictionary by it.
CREATE TABLE [dbo].[Modem] (
    [dispositivoID] int NOT NULL PRIMARY KEY,
    [portaCOM] varchar(20) NULL,
    [imei] varchar(50) NULL UNIQUE,
    [baudrate] varchar(20) NULL,
    [handler] int NULL
);
GO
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
CREATE TABLE [dbo].[CartaoGrupo] (
    [dispositivoID] int NOT NULL,
    [grupoID] int NOT NULL,
    [cartaoID] int NULL,
    [listaID] int NULL,
    [protocoloID] int NULL,
    CONSTRAINT [PK_CartaoGrupo] PRIMARY KEY ([dispositivoID], [grupoID])
);
GO

-- ---------------------------------------------------------------------------------------------
-- Modem configuration per race (src/Provas/DALConfigModem.cs; read by src/Dispositivos/DALModem.cs)
-- (also needed by Provas)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[ConfigModem] (
    [dispositivoID] int NOT NULL,
    [provaID] int NOT NULL,
    [modoId] int NULL,
    CONSTRAINT [PK_ConfigModem] PRIMARY KEY ([provaID], [dispositivoID])
);
GO

-- The device with id 0 ("none"), which the ...NotInProva lists always offer, as a safety box and as
-- a data logger.
SET IDENTITY_INSERT [dbo].[DispositivoComunicacao] ON;
INSERT INTO [dbo].[DispositivoComunicacao] ([dispositivoID], [designacao], [activo]) VALUES (0, 'Nenhum', 1);
SET IDENTITY_INSERT [dbo].[DispositivoComunicacao] OFF;
INSERT INTO [dbo].[SafetyBox] ([dispositivoID]) VALUES (0);
INSERT INTO [dbo].[DataLogger] ([dispositivoID]) VALUES (0);
GO

CREATE PROCEDURE [dbo].[InserirEstadoCartao]
    @estado varchar(100),
    @observacoes varchar(500)
AS
BEGIN
    INSERT INTO [EstadoCartao] ([estado], [observacoes]) VALUES (@estado, @observacoes);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarEstadoCartao]
    @id int
AS
BEGIN
    DELETE FROM [EstadoCartao] WHERE [estadoCartaoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarEstadoCartao]
    @id int,
    @estado varchar(100),
    @observacoes varchar(500)
AS
BEGIN
    UPDATE [EstadoCartao] SET [estado] = @estado, [observacoes] = @observacoes WHERE [estadoCartaoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirCartao]
    @numero varchar(50),
    @designacao varchar(100),
    @pin varchar(20),
    @temPin bit,
    @estadoCartaoID int
AS
BEGIN
    INSERT INTO [Cartao] ([numero], [designacao], [pin], [temPin], [estadoCartaoID])
    VALUES (@numero, @designacao, @pin, @temPin, @estadoCartaoID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarCartao]
    @ID int
AS
BEGIN
    DELETE FROM [Cartao] WHERE [cartaoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarCartao]
    @id int,
    @numero varchar(50),
    @designacao varchar(100),
    @pin varchar(20),
    @temPin bit,
    @estadoCartaoID int
AS
BEGIN
    UPDATE [Cartao] SET [numero] = @numero, [designacao] = @designacao, [pin] = @pin, [temPin] = @temPin,
        [estadoCartaoID] = @estadoCartaoID
    WHERE [cartaoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
-- Inserts @numTotal cards numbered upward from @numInicial, named @nome followed by a counter that
-- starts at @numInicialNome. Numbers already present are skipped; @totalInseridos counts the cards
-- actually inserted.
CREATE PROCEDURE [dbo].[InserirGamaCartoes]
    @totalInseridos int OUTPUT,
    @numInicial varchar(50),
    @numTotal int,
    @nome varchar(100),
    @numInicialNome int,
    @temPin bit,
    @pin varchar(20),
    @estado int
AS
BEGIN
    DECLARE @i int = 0;
    DECLARE @numero varchar(50);
    SET @totalInseridos = 0;
    WHILE @i < @numTotal
    BEGIN
        SET @numero = CAST(CAST(@numInicial AS bigint) + @i AS varchar(50));
        IF NOT EXISTS (SELECT * FROM [Cartao] WHERE [numero] = @numero)
        BEGIN
            INSERT INTO [Cartao] ([numero], [designacao], [pin], [temPin], [estadoCartaoID])
            VALUES (@numero, CONCAT(@nome, @numInicialNome + @i), @pin, @temPin, @estado);
            SET @totalInseridos = @totalInseridos + 1;
        END
        SET @i = @i + 1;
    END
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[InserirGrupoOperador]
    @designacao varchar(100),
    @smsc varchar(50),
    @indicativoID int
AS
BEGIN
    INSERT INTO [GrupoOperador] ([designacao], [smsc], [indicativoID]) VALUES (@designacao, @smsc, @indicativoID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarGrupoOperador]
    @id int
AS
BEGIN
    DELETE FROM [GrupoOperador] WHERE [grupoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarGrupoOperador]
    @grupoID int,
    @designacao varchar(100),
    @smsc varchar(50),
    @indicativoID int
AS
BEGIN
    UPDATE [GrupoOperador] SET [designacao] = @designacao, [smsc] = @smsc, [indicativoID] = @indicativoID
    WHERE [grupoID] = @grupoID;
    RETURN @@ROWCOUNT;
END
GO
-- A card group for a card that does not exist is refused. The data logger's cards come without
-- @ListaID and @ProtocoloID.
CREATE PROCEDURE [dbo].[InserirCartaoGrupo]
    @dispositivoID int,
    @grupoID int,
    @cartaoID int,
    @ListaID int = NULL,
    @ProtocoloID int = NULL
AS
BEGIN
    IF NOT EXISTS (SELECT * FROM [Cartao] WHERE [cartaoID] = @cartaoID) RETURN 0;
    INSERT INTO [CartaoGrupo] ([dispositivoID], [grupoID], [cartaoID], [listaID], [protocoloID])
    VALUES (@dispositivoID, @grupoID, @cartaoID, @ListaID, @ProtocoloID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarCartaoGrupo]
    @DispositivoID int,
    @GrupoID int
AS
BEGIN
    DELETE FROM [CartaoGrupo] WHERE [dispositivoID] = @DispositivoID AND [grupoID] = @GrupoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarCartaoGrupo]
    @dispositivoID int,
    @grupoID int,
    @cartaoID int,
    @ListaID int,
    @ProtocoloID int
AS
BEGIN
    UPDATE [CartaoGrupo] SET [cartaoID] = @cartaoID, [listaID] = @ListaID, [protocoloID] = @ProtocoloID
    WHERE [dispositivoID] = @dispositivoID AND [grupoID] = @grupoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirMarca]
    @designacao varchar(100)
AS
BEGIN
    INSERT INTO [Marca] ([designacao]) VALUES (@designacao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarMarca]
    @ID int
AS
BEGIN
    DELETE FROM [Marca] WHERE [marcaID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarMarca]
    @ID int,
    @designacao varchar(100)
AS
BEGIN
    UPDATE [Marca] SET [designacao] = @designacao WHERE [marcaID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
-- Each device is a DispositivoComunicacao row (activo by default) plus a row of its kind; @ID hands
-- back the new dispositivoID.
CREATE PROCEDURE [dbo].[InserirDataLogger]
    @ID int = NULL OUTPUT,
    @protocoloID int,
    @designacao varchar(100),
    @marcaID int
AS
BEGIN
    INSERT INTO [DispositivoComunicacao] ([designacao], [marcaID]) VALUES (@designacao, @marcaID);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    INSERT INTO [DataLogger] ([dispositivoID], [ProtocoloID]) VALUES (@ID, @protocoloID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarDataLogger]
    @ID int
AS
BEGIN
    DELETE FROM [DataLogger] WHERE [dispositivoID] = @ID;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [DispositivoComunicacao] WHERE [dispositivoID] = @ID;
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarDataLogger]
    @safetyboxid int,
    @protocoloID int,
    @designacao varchar(100),
    @marcaID int,
    @activo bit
AS
BEGIN
    UPDATE [DataLogger] SET [ProtocoloID] = @protocoloID WHERE [dispositivoID] = @safetyboxid;
    IF @@ROWCOUNT <> 1 RETURN 0;
    UPDATE [DispositivoComunicacao] SET [designacao] = @designacao, [marcaID] = @marcaID, [activo] = @activo
    WHERE [dispositivoID] = @safetyboxid;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirSafetyBox]
    @ID int = NULL OUTPUT,
    @protocoloID int,
    @designacao varchar(100),
    @marcaID int,
    @password varchar(50),
    @unirRota bit,
    @unitID varchar(50),
    @apagarPosicoes bit,
    @baudrate int
AS
BEGIN
    INSERT INTO [DispositivoComunicacao] ([designacao], [marcaID]) VALUES (@designacao, @marcaID);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    INSERT INTO [SafetyBox] ([dispositivoID], [password], [UnirRota], [ProtocoloID], [UnitID], [ApagarPosicoes], [baudrate])
    VALUES (@ID, @password, @unirRota, @protocoloID, @unitID, @apagarPosicoes, @baudrate);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarSafetyBox]
    @ID int
AS
BEGIN
    DELETE FROM [SafetyBox] WHERE [dispositivoID] = @ID;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [DispositivoComunicacao] WHERE [dispositivoID] = @ID;
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarSafetyBox]
    @safetyboxid int,
    @protocoloID int,
    @designacao varchar(100),
    @marcaID int,
    @activo bit,
    @password varchar(50),
    @unirRota bit,
    @unitID varchar(50),
    @apagarPosicoes bit,
    @baudrate int
AS
BEGIN
    UPDATE [SafetyBox] SET [password] = @password, [UnirRota] = @unirRota, [ProtocoloID] = @protocoloID,
        [UnitID] = @unitID, [ApagarPosicoes] = @apagarPosicoes, [baudrate] = @baudrate
    WHERE [dispositivoID] = @safetyboxid;
    IF @@ROWCOUNT <> 1 RETURN 0;
    UPDATE [DispositivoComunicacao] SET [designacao] = @designacao, [marcaID] = @marcaID, [activo] = @activo
    WHERE [dispositivoID] = @safetyboxid;
    RETURN @@ROWCOUNT;
END
GO
-- A modem whose IMEI is already taken is refused before any row is written.
CREATE PROCEDURE [dbo].[InserirModem]
    @ID int = NULL OUTPUT,
    @designacao varchar(100),
    @marcaID int,
    @imei varchar(50),
    @baudrate varchar(20),
    @handler int
AS
BEGIN
    IF EXISTS (SELECT * FROM [Modem] WHERE [imei] = @imei) RETURN 0;
    INSERT INTO [DispositivoComunicacao] ([designacao], [marcaID]) VALUES (@designacao, @marcaID);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    INSERT INTO [Modem] ([dispositivoID], [imei], [baudrate], [handler]) VALUES (@ID, @imei, @baudrate, @handler);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarModem]
    @ID int
AS
BEGIN
    DELETE FROM [Modem] WHERE [dispositivoID] = @ID;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [DispositivoComunicacao] WHERE [dispositivoID] = @ID;
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarModem]
    @id int,
    @designacao varchar(100),
    @marcaID int,
    @activo bit,
    @portaCOM varchar(20),
    @imei varchar(50),
    @baudrate varchar(20),
    @handler int
AS
BEGIN
    UPDATE [Modem] SET [portaCOM] = @portaCOM, [imei] = @imei, [baudrate] = @baudrate, [handler] = @handler
    WHERE [dispositivoID] = @id;
    IF @@ROWCOUNT <> 1 RETURN 0;
    UPDATE [DispositivoComunicacao] SET [designacao] = @designacao, [marcaID] = @marcaID, [activo] = @activo
    WHERE [dispositivoID] = @id;
    RETURN @@ROWCOUNT;
END
GO
