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
-- Race organisation: organisers, stages and their states, participation states, staff roles,
-- call signs, operating modes, time windows, modem and safety box configuration (src/Provas)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[Organizador] (
    [organizadorID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nome] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[EstadoEtapaProva] (
    [estadoEtapaProvaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [estado] varchar(50) NULL
);
GO
CREATE TABLE [dbo].[EstadoParticipacao] (
    [EstadoParticipacaoID] int NOT NULL PRIMARY KEY,
    [estado] varchar(50) NULL
);
GO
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
CREATE TABLE [dbo].[FuncaoProva] (
    [pessoaID] int NOT NULL,
    [funcaoID] int NOT NULL,
    [provaID] int NOT NULL,
    CONSTRAINT [PK_FuncaoProva] PRIMARY KEY ([pessoaID], [funcaoID], [provaID])
);
GO
CREATE TABLE [dbo].[Indicativo] (
    [indicativoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [indicativo] varchar(50) NULL,
    [pais] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[ModoFuncionamento] (
    [modoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [modo] varchar(50) NULL
);
GO
CREATE TABLE [dbo].[LimitacaoHorasRota] (
    [provaid] int NOT NULL,
    [etapaid] int NOT NULL,
    [veiculoid] int NOT NULL,
    [pilotoid] int NULL,
    [Seq] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [hini] datetime NULL,
    [hfim] datetime NULL
);
GO
CREATE TABLE [dbo].[ConfigModem] (
    [dispositivoID] int NOT NULL,
    [provaID] int NOT NULL,
    [modoId] int NULL,
    CONSTRAINT [PK_ConfigModem] PRIMARY KEY ([provaID], [dispositivoID])
);
GO
CREATE TABLE [dbo].[ConfigSB] (
    [dispositivoID] int NOT NULL,
    [comandoId] int NOT NULL,
    [protocoloID] int NOT NULL,
    [descricao] varchar(255) NULL,
    [data] datetime NULL,
    CONSTRAINT [PK_ConfigSB] PRIMARY KEY ([dispositivoID], [comandoId], [protocoloID])
);
GO
CREATE TABLE [dbo].[ConfigSBDetalhe] (
    [dispositivoID] int NOT NULL,
    [comandoId] int NOT NULL,
    [protocoloID] int NOT NULL,
    [parametroID] int NOT NULL,
    [paramValue] varchar(255) NULL,
    [obs] varchar(500) NULL,
    CONSTRAINT [PK_ConfigSBDetalhe] PRIMARY KEY ([dispositivoID], [comandoId], [protocoloID], [parametroID])
);
GO
-- Seed rows. Stage (and race) states get ids 1, 2, 3; participation state 0 is NaProva
-- (SRODL.ClassDefinition.Enumeradores.EstadoParticipacao, used by src/Anomalias/DALAnomalias.cs);
-- operating modes get ids 1, 2.
INSERT INTO [dbo].[EstadoEtapaProva] ([estado]) VALUES ('Planeada'), ('Em curso'), ('Terminada');
GO
INSERT INTO [dbo].[EstadoParticipacao] ([EstadoParticipacaoID], [estado]) VALUES
    (0, 'Na prova'),
    (1, 'Desistiu'),
    (2, 'Terminou');
GO
INSERT INTO [dbo].[ModoFuncionamento] ([modo]) VALUES ('Normal'), ('Teste');
GO
-- A new race gets its virtual stage (etapaID 1, src/Provas/DALEtapa.cs GetEtapaVirtual);
-- InserirEtapa numbers the race's other stages from 2 on.
CREATE PROCEDURE [dbo].[InserirProva]
    @nome varchar(100),
    @localizacao varchar(100),
    @organizadorID int,
    @grupoOperadorID int,
    @estadoProvaID int,
    @gmt int,
    @caucao float
AS
BEGIN
    DECLARE @provaID int;
    INSERT INTO [Prova] ([nome], [localizacao], [gmt], [organizadorID], [grupoOperadorID], [estadoProvaID], [caucao])
    VALUES (@nome, @localizacao, @gmt, @organizadorID, @grupoOperadorID, @estadoProvaID, @caucao);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @provaID = SCOPE_IDENTITY();
    INSERT INTO [Etapa] ([ProvaID], [etapaID], [nome], [estadoEtapaID]) VALUES (@provaID, 1, 'Virtual', @estadoProvaID);
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ApagarProva]
    @id int
AS
BEGIN
    DELETE FROM [Prova] WHERE [provaID] = @id;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [Etapa] WHERE [ProvaID] = @id AND [etapaID] = 1;
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarProva]
    @provaID int,
    @nome varchar(100),
    @localizacao varchar(100),
    @organizadorID int,
    @grupoOperadorID int,
    @estadoProvaID int,
    @gmt int,
    @caucao float
AS
BEGIN
    UPDATE [Prova] SET [nome] = @nome, [localizacao] = @localizacao, [gmt] = @gmt, [organizadorID] = @organizadorID,
        [grupoOperadorID] = @grupoOperadorID, [estadoProvaID] = @estadoProvaID, [caucao] = @caucao
    WHERE [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirEtapa]
    @ProvaID int,
    @nome varchar(100),
    @dataPrevista datetime,
    @estadoEtapaID int
AS
BEGIN
    DECLARE @etapaID int;
    IF NOT EXISTS (SELECT 1 FROM [Prova] WHERE [provaID] = @ProvaID) RETURN 0;
    SELECT @etapaID = ISNULL(MAX([etapaID]), 1) + 1 FROM [Etapa] WHERE [ProvaID] = @ProvaID;
    INSERT INTO [Etapa] ([ProvaID], [etapaID], [nome], [dataPrevista], [estadoEtapaID])
    VALUES (@ProvaID, @etapaID, @nome, @dataPrevista, @estadoEtapaID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarEtapa]
    @ProvaID int,
    @EtapaID int
AS
BEGIN
    DELETE FROM [Etapa] WHERE [ProvaID] = @ProvaID AND [etapaID] = @EtapaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarEtapa]
    @ProvaID int,
    @etapaID int,
    @nome varchar(100),
    @dataPrevista datetime,
    @estadoEtapaID int
AS
BEGIN
    UPDATE [Etapa] SET [nome] = @nome, [dataPrevista] = @dataPrevista, [estadoEtapaID] = @estadoEtapaID
    WHERE [ProvaID] = @ProvaID AND [etapaID] = @etapaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirEstadoEtapaProva]
    @estado varchar(50)
AS
BEGIN
    INSERT INTO [EstadoEtapaProva] ([estado]) VALUES (@estado);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarEstadoEtapaProva]
    @id int
AS
BEGIN
    DELETE FROM [EstadoEtapaProva] WHERE [estadoEtapaProvaID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarEstadoEtapaProva]
    @estadoEtapaProvaID int,
    @estado varchar(50)
AS
BEGIN
    UPDATE [EstadoEtapaProva] SET [estado] = @estado WHERE [estadoEtapaProvaID] = @estadoEtapaProvaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirParticipacaoProva]
    @pilotoID int,
    @equipaID int,
    @safetyBoxID int,
    @veiculoID int,
    @provaID int,
    @estadoParticipacaoID int
AS
BEGIN
    INSERT INTO [ParticipacaoProva] ([PilotoID], [EquipaID], [SafetyBoxID], [VeiculoID], [ProvaID], [estadoParticipacaoID])
    VALUES (@pilotoID, @equipaID, @safetyBoxID, @veiculoID, @provaID, @estadoParticipacaoID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarParticipacaoProva]
    @veiculoID int,
    @provaID int
AS
BEGIN
    DELETE FROM [ParticipacaoProva] WHERE [ProvaID] = @provaID AND [VeiculoID] = @veiculoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarParticipacaoProva]
    @pilotoID int,
    @equipaID int,
    @safetyBoxID int,
    @veiculoID int,
    @provaID int,
    @estadoParticipacaoID int
AS
BEGIN
    UPDATE [ParticipacaoProva] SET [PilotoID] = @pilotoID, [EquipaID] = @equipaID, [SafetyBoxID] = @safetyBoxID,
        [estadoParticipacaoID] = @estadoParticipacaoID
    WHERE [ProvaID] = @provaID AND [VeiculoID] = @veiculoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirOrganizador]
    @nome varchar(100)
AS
BEGIN
    INSERT INTO [Organizador] ([nome]) VALUES (@nome);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarOrganizador]
    @ID int
AS
BEGIN
    DELETE FROM [Organizador] WHERE [organizadorID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarOrganizador]
    @organizadorID int,
    @nome varchar(100)
AS
BEGIN
    UPDATE [Organizador] SET [nome] = @nome WHERE [organizadorID] = @organizadorID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirFuncaoProva]
    @pessoaID int,
    @funcaoID int,
    @provaID int
AS
BEGIN
    INSERT INTO [FuncaoProva] ([pessoaID], [funcaoID], [provaID]) VALUES (@pessoaID, @funcaoID, @provaID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarFuncaoProva]
    @pessoaID int,
    @funcaoID int,
    @provaID int
AS
BEGIN
    DELETE FROM [FuncaoProva] WHERE [pessoaID] = @pessoaID AND [funcaoID] = @funcaoID AND [provaID] = @provaID;
    RETURN @@ROWCOUNT;
END
GO
-- Every column of FuncaoProva is part of its key, so there is nothing to change: 1 when the row exists.
CREATE PROCEDURE [dbo].[ActualizarFuncaoProva]
    @pessoaID int,
    @funcaoID int,
    @provaID int
AS
BEGIN
    IF EXISTS (SELECT 1 FROM [FuncaoProva] WHERE [pessoaID] = @pessoaID AND [funcaoID] = @funcaoID AND [provaID] = @provaID) RETURN 1;
    RETURN 0;
END
GO
CREATE PROCEDURE [dbo].[InserirIndicativo]
    @indicativo varchar(50),
    @pais varchar(100)
AS
BEGIN
    INSERT INTO [Indicativo] ([indicativo], [pais]) VALUES (@indicativo, @pais);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarIndicativo]
    @ID int
AS
BEGIN
    DELETE FROM [Indicativo] WHERE [indicativoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarIndicativo]
    @indicativoID int,
    @indicativo varchar(50),
    @pais varchar(100)
AS
BEGIN
    UPDATE [Indicativo] SET [indicativo] = @indicativo, [pais] = @pais WHERE [indicativoID] = @indicativoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirModoFuncionamento]
    @modo varchar(50)
AS
BEGIN
    INSERT INTO [ModoFuncionamento] ([modo]) VALUES (@modo);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarModoFuncionamento]
    @ID int
AS
BEGIN
    DELETE FROM [ModoFuncionamento] WHERE [modoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarModoFuncionamento]
    @modoID int,
    @modo varchar(50)
AS
BEGIN
    UPDATE [ModoFuncionamento] SET [modo] = @modo WHERE [modoID] = @modoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirConfigModem]
    @dispositivoID int,
    @provaID int,
    @modoID int
AS
BEGIN
    INSERT INTO [ConfigModem] ([dispositivoID], [provaID], [modoId]) VALUES (@dispositivoID, @provaID, @modoID);
    RETURN @@ROWCOUNT;
END
GO
-- Deletes by the key (provaID, dispositivoID); @modoID is sent too but does not choose the row.
CREATE PROCEDURE [dbo].[ApagarConfigModem]
    @dispositivoID int,
    @provaID int,
    @modoID int
AS
BEGIN
    DELETE FROM [ConfigModem] WHERE [provaID] = @provaID AND [dispositivoID] = @dispositivoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarConfigModem]
    @dispositivoID int,
    @provaID int,
    @modoID int
AS
BEGIN
    UPDATE [ConfigModem] SET [modoId] = @modoID WHERE [provaID] = @provaID AND [dispositivoID] = @dispositivoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirConfigSB]
    @DispositivoID int,
    @ComandoID int,
    @ProtocoloID int,
    @Descricao varchar(255),
    @Data datetime
AS
BEGIN
    INSERT INTO [ConfigSB] ([dispositivoID], [comandoId], [protocoloID], [descricao], [data])
    VALUES (@DispositivoID, @ComandoID, @ProtocoloID, @Descricao, @Data);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarConfigSB]
    @dispositivoID int,
    @ComandoID int,
    @ProtocoloID int
AS
BEGIN
    DELETE FROM [ConfigSB] WHERE [dispositivoID] = @dispositivoID AND [comandoId] = @ComandoID AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarConfigSB]
    @DispositivoID int,
    @ComandoID int,
    @ProtocoloID int,
    @Descricao varchar(255),
    @Data datetime
AS
BEGIN
    UPDATE [ConfigSB] SET [descricao] = @Descricao, [data] = @Data
    WHERE [dispositivoID] = @DispositivoID AND [comandoId] = @ComandoID AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirConfigSBDetalhe]
    @DispositivoID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int,
    @ParamValue varchar(255),
    @observacoes varchar(500)
AS
BEGIN
    INSERT INTO [ConfigSBDetalhe] ([dispositivoID], [comandoId], [protocoloID], [parametroID], [paramValue], [obs])
    VALUES (@DispositivoID, @ComandoID, @ProtocoloID, @ParametroID, @ParamValue, @observacoes);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarConfigSBDetalhe]
    @dispositivoID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int
AS
BEGIN
    DELETE FROM [ConfigSBDetalhe]
    WHERE [dispositivoID] = @dispositivoID AND [comandoId] = @ComandoID AND [protocoloID] = @ProtocoloID AND [parametroID] = @ParametroID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarConfigSBDetalhe]
    @DispositivoID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int,
    @ParamValue varchar(255),
    @Observacoes varchar(500)
AS
BEGIN
    UPDATE [ConfigSBDetalhe] SET [paramValue] = @ParamValue, [obs] = @Observacoes
    WHERE [dispositivoID] = @DispositivoID AND [comandoId] = @ComandoID AND [protocoloID] = @ProtocoloID AND [parametroID] = @ParametroID;
    RETURN @@ROWCOUNT;
END
GO
