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
-- Routes, markers, radar zones and infractions (src/Rotas: DALRotaRaw, DALRota, DALMarco,
-- DALZonaRadar, DALGrupoImagem, DALTipoInfraccao, DALInfraccao)
-- ---------------------------------------------------------------------------------------------
-- RotaRaw.posicaoID, Marco.marcoID and ZonaRadar.ZonaID are not identities: the import inserts
-- them explicitly (src/DALDBManager.cs), and the Inserir procedures number them within the race
-- (and stage).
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
CREATE TABLE [dbo].[GrupoImagem] (
    [grupoimagemid] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [caminho] varchar(255) NULL,
    [descricao] varchar(255) NULL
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
CREATE TABLE [dbo].[TipoInfraccao] (
    [tipoInfraccaoID] int NOT NULL PRIMARY KEY,
    [tipo] varchar(100) NULL
);
GO
INSERT INTO [dbo].[TipoInfraccao] ([tipoInfraccaoID], [tipo]) VALUES
    (1, 'Excesso de velocidade'),
    (2, 'Zona de exclusão'),
    (3, 'Checkpoint falhado');
GO
CREATE TABLE [dbo].[Infraccoes] (
    [ProvaID] int NOT NULL,
    [EtapaID] int NOT NULL,
    [InfraccaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [VeiculoID] int NULL,
    [TipoInfraccao] int NULL,
    [ZonaID] int NULL,
    [Velocidade] int NULL,
    [RotaID] int NULL,
    [Distancia] float NULL,
    [Penalizacao] int NULL
);
GO
-- GPS route points (also needed by GPS): read by DALMarco.GetApproxRotaID and joined by the
-- DALInfraccao queries (Infraccoes.RotaID = RotaGPS.id).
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
CREATE PROCEDURE [dbo].[InserirRotaRaw]
    @provaID int,
    @data datetime,
    @longitude float,
    @latitude float,
    @velocidadeLevantamento int,
    @sensores int,
    @rumo int,
    @cobertura bit,
    @safetyid int
AS
BEGIN
    DECLARE @posicaoID int;
    SELECT @posicaoID = ISNULL(MAX([posicaoID]), 0) + 1 FROM [RotaRaw] WHERE [provaID] = @provaID;
    INSERT INTO [RotaRaw] ([provaID], [posicaoID], [data], [longitude], [latitude], [velocidadeLevantamento], [sensores], [rumo], [cobertura], [safetyid])
    VALUES (@provaID, @posicaoID, @data, @longitude, @latitude, @velocidadeLevantamento, @sensores, @rumo, @cobertura, @safetyid);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarRotaRaw]
    @provaID int,
    @posicaoID int
AS
BEGIN
    DELETE FROM [RotaRaw] WHERE [provaID] = @provaID AND [posicaoID] = @posicaoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarRotaRaw]
    @provaID int,
    @posicaoID int,
    @data datetime,
    @longitude float,
    @latitude float,
    @velocidadeLevantamento int,
    @sensores int,
    @rumo int,
    @cobertura bit,
    @safetyid int
AS
BEGIN
    UPDATE [RotaRaw] SET [data] = @data, [longitude] = @longitude, [latitude] = @latitude,
        [velocidadeLevantamento] = @velocidadeLevantamento, [sensores] = @sensores, [rumo] = @rumo,
        [cobertura] = @cobertura, [safetyid] = @safetyid
    WHERE [provaID] = @provaID AND [posicaoID] = @posicaoID;
    RETURN @@ROWCOUNT;
END
GO
-- Deletes the point of a race's position only when it was recorded by that unit at that time.
CREATE PROCEDURE [dbo].[ApagarRotaRawData]
    @provaID int,
    @posicaoID int,
    @data datetime,
    @safetyID int
AS
BEGIN
    DELETE FROM [RotaRaw]
    WHERE [provaID] = @provaID AND [posicaoID] = @posicaoID AND [safetyid] = @safetyID AND [data] = @data;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirRotaMain]
    @provaID int,
    @posicaoID int,
    @data datetime,
    @longitude float,
    @latitude float,
    @velocidadeLevantamento int,
    @sensores int,
    @rumo int,
    @etapaID int,
    @cobertura bit
AS
BEGIN
    INSERT INTO [RotaMain] ([provaID], [posicaoID], [data], [longitude], [latitude], [velocidadeLevantamento], [sensores], [rumo], [etapaID], [cobertura])
    VALUES (@provaID, @posicaoID, @data, @longitude, @latitude, @velocidadeLevantamento, @sensores, @rumo, @etapaID, @cobertura);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarRotaMain]
    @provaID int,
    @etapaID int,
    @posicaoID int
AS
BEGIN
    DELETE FROM [RotaMain] WHERE [provaID] = @provaID AND [etapaID] = @etapaID AND [posicaoID] = @posicaoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarRotaMain]
    @provaID int,
    @posicaoID int,
    @data datetime,
    @longitude float,
    @latitude float,
    @velocidadeLevantamento int,
    @sensores int,
    @rumo int,
    @etapaID int,
    @cobertura bit
AS
BEGIN
    UPDATE [RotaMain] SET [data] = @data, [longitude] = @longitude, [latitude] = @latitude,
        [velocidadeLevantamento] = @velocidadeLevantamento, [sensores] = @sensores, [rumo] = @rumo,
        [cobertura] = @cobertura
    WHERE [provaID] = @provaID AND [etapaID] = @etapaID AND [posicaoID] = @posicaoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirMarco]
    @provaID int,
    @etapaID int,
    @longitude float,
    @latitude float,
    @label varchar(100),
    @grupoimagemid int,
    @zonaexcepcao bit,
    @chk bit,
    @raio int
AS
BEGIN
    DECLARE @marcoID int;
    SELECT @marcoID = ISNULL(MAX([marcoid]), 0) + 1 FROM [Marco] WHERE [provaid] = @provaID AND [etapaid] = @etapaID;
    INSERT INTO [Marco] ([provaid], [marcoid], [longitude], [latitude], [label], [grupoimagemid], [etapaid], [zonaexcepcao], [raio], [chk])
    VALUES (@provaID, @marcoID, @longitude, @latitude, @label, @grupoimagemid, @etapaID, @zonaexcepcao, @raio, @chk);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarMarco]
    @provaid int,
    @etapaID int,
    @marcoid int
AS
BEGIN
    DELETE FROM [Marco] WHERE [provaid] = @provaid AND [etapaid] = @etapaID AND [marcoid] = @marcoid;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarMarco]
    @provaID int,
    @etapaid int,
    @marcoID int,
    @longitude float,
    @latitude float,
    @label varchar(100),
    @grupoimagemid int,
    @zonaexcepcao bit,
    @chk bit,
    @raio int
AS
BEGIN
    UPDATE [Marco] SET [longitude] = @longitude, [latitude] = @latitude, [label] = @label,
        [grupoimagemid] = @grupoimagemid, [zonaexcepcao] = @zonaexcepcao, [chk] = @chk, [raio] = @raio
    WHERE [provaid] = @provaID AND [etapaid] = @etapaid AND [marcoid] = @marcoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirZonaRadar]
    @ProvaID int,
    @EtapaID int,
    @ZonaNome varchar(100),
    @PosicaoInicio int,
    @PosicaoFim int,
    @VelocidadeZona int
AS
BEGIN
    DECLARE @ZonaID int;
    SELECT @ZonaID = ISNULL(MAX([ZonaID]), 0) + 1 FROM [ZonaRadar] WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID;
    INSERT INTO [ZonaRadar] ([ZonaID], [ProvaID], [EtapaID], [zonaNome], [posicaoInicio], [posicaoFim], [velocidadeZona])
    VALUES (@ZonaID, @ProvaID, @EtapaID, @ZonaNome, @PosicaoInicio, @PosicaoFim, @VelocidadeZona);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarZonaRadar]
    @ProvaID int,
    @EtapaID int,
    @ZonaID int
AS
BEGIN
    DELETE FROM [ZonaRadar] WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID AND [ZonaID] = @ZonaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarZonaRadar]
    @ProvaID int,
    @EtapaID int,
    @ZonaNome varchar(100),
    @PosicaoInicio int,
    @PosicaoFim int,
    @VelocidadeZona int,
    @ZonaID int
AS
BEGIN
    UPDATE [ZonaRadar] SET [zonaNome] = @ZonaNome, [posicaoInicio] = @PosicaoInicio, [posicaoFim] = @PosicaoFim,
        [velocidadeZona] = @VelocidadeZona
    WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID AND [ZonaID] = @ZonaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirGrupoImagem]
    @caminho varchar(255),
    @descricao varchar(255)
AS
BEGIN
    INSERT INTO [GrupoImagem] ([caminho], [descricao]) VALUES (@caminho, @descricao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarGrupoImagem]
    @grupoimagemID int
AS
BEGIN
    DELETE FROM [GrupoImagem] WHERE [grupoimagemid] = @grupoimagemID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarGrupoImagem]
    @grupoimagemid int,
    @caminho varchar(255),
    @descricao varchar(255)
AS
BEGIN
    UPDATE [GrupoImagem] SET [caminho] = @caminho, [descricao] = @descricao WHERE [grupoimagemid] = @grupoimagemid;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirInfraccao]
    @ProvaID int,
    @EtapaID int,
    @veiculoID int,
    @tipoinfraccao int,
    @zonaID int,
    @velocidade int,
    @rotaID int,
    @distancia float,
    @penalizacao int
AS
BEGIN
    INSERT INTO [Infraccoes] ([ProvaID], [EtapaID], [VeiculoID], [TipoInfraccao], [ZonaID], [Velocidade], [RotaID], [Distancia], [Penalizacao])
    VALUES (@ProvaID, @EtapaID, @veiculoID, @tipoinfraccao, @zonaID, @velocidade, @rotaID, @distancia, @penalizacao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarInfraccao]
    @ProvaID int,
    @EtapaID int,
    @InfraccaoID int
AS
BEGIN
    DELETE FROM [Infraccoes] WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID AND [InfraccaoID] = @InfraccaoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarInfraccao]
    @ProvaID int,
    @EtapaID int,
    @InfraccaoID int,
    @veiculoID int,
    @tipoinfraccao int,
    @zonaID int,
    @velocidade int,
    @rotaID int,
    @distancia float,
    @penalizacao int
AS
BEGIN
    UPDATE [Infraccoes] SET [VeiculoID] = @veiculoID, [TipoInfraccao] = @tipoinfraccao, [ZonaID] = @zonaID,
        [Velocidade] = @velocidade, [RotaID] = @rotaID, [Distancia] = @distancia, [Penalizacao] = @penalizacao
    WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID AND [InfraccaoID] = @InfraccaoID;
    RETURN @@ROWCOUNT;
END
GO
-- Deletes every infraction of that type for the vehicle in the stage: 1 when there was at least
-- one, 0 when there was none.
CREATE PROCEDURE [dbo].[ApagarInfraccaoTipoInfraccao]
    @ProvaID int,
    @EtapaID int,
    @VeiculoID int,
    @TipoInfraccao int
AS
BEGIN
    DELETE FROM [Infraccoes]
    WHERE [ProvaID] = @ProvaID AND [EtapaID] = @EtapaID AND [VeiculoID] = @VeiculoID AND [TipoInfraccao] = @TipoInfraccao;
    IF @@ROWCOUNT = 0 RETURN 0;
    RETURN 1;
END
GO
