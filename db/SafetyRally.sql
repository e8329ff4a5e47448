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
-- Protocols, commands and their parameters, configuration lists, the outgoing queue and the
-- communication log (src/Protocolos, src/DALListaConfiguracoes.cs, src/DALConfiguracaoComando.cs,
-- src/DALConfiguracaoParametro.cs, src/DALPendente.cs, src/Logs/DALLogComunicacao.cs)
-- ---------------------------------------------------------------------------------------------
-- Protocolo and TipoComando are read with SELECT *: keep their column order.
CREATE TABLE [dbo].[Protocolo] (
    [protocoloID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL,
    [handler] int NULL
);
GO
CREATE TABLE [dbo].[TipoComando] (
    [tipocomandoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [descricao] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Comando] (
    [comandoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [protocoloID] int NOT NULL,
    [tipocomandoID] int NULL,
    [designacao] varchar(100) NULL,
    [nomeDisplay] varchar(100) NULL,
    [comandoStr] varchar(500) NULL,
    [exemplo] varchar(500) NULL
);
GO
CREATE TABLE [dbo].[Parametro] (
    [parametroID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [comandoID] int NOT NULL,
    [protocoloID] int NOT NULL,
    [nome] varchar(100) NULL,
    [valorPorDefeito] varchar(100) NULL,
    [tipoDado] int NULL,
    [descricao] varchar(500) NULL
);
GO
CREATE TABLE [dbo].[ListaConfiguracoes] (
    [listaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [protocoloID] int NOT NULL,
    [GrupoOperadorID] int NULL,
    [Nome] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[ConfiguracaoComando] (
    [listaID] int NOT NULL,
    [comandoID] int NOT NULL,
    [protocoloID] int NOT NULL,
    CONSTRAINT [PK_ConfiguracaoComando] PRIMARY KEY ([listaID], [comandoID], [protocoloID])
);
GO
CREATE TABLE [dbo].[ConfiguracaoParametro] (
    [listaID] int NOT NULL,
    [comandoID] int NOT NULL,
    [protocoloID] int NOT NULL,
    [parametroID] int NOT NULL,
    [valor] varchar(100) NULL,
    CONSTRAINT [PK_ConfiguracaoParametro] PRIMARY KEY ([listaID], [comandoID], [protocoloID], [parametroID])
);
GO
-- PendenteID grows with every entry: the Pop methods take the lowest first.
CREATE TABLE [dbo].[Pendente] (
    [ProvaID] int NOT NULL,
    [PendenteID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [modoSaida] int NULL,
    [protocoloID] int NULL,
    [destino] varchar(100) NULL,
    [comando] varchar(500) NULL,
    [data] datetime NULL,
    [tipoComandoID] int NULL
);
GO
CREATE TABLE [dbo].[LogComunicacao] (
    [LogComunicacaoid] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [provaid] int NULL,
    [etapaid] int NULL,
    [datai] datetime NULL,
    [dataf] datetime NULL,
    [numTelefone] varchar(50) NULL,
    [veiculoID] int NULL,
    [comandoenviado] varchar(500) NULL,
    [tipocomunicacaoid] int NULL,
    [comandorecebido] varchar(500) NULL,
    [sucesso] bit NULL,
    [tipocomandoID] int NULL
);
GO
-- Command types 1 and 2 are always offered (DALTipoComando.GetAvailableComandos); the code fixes
-- only their ids, the descriptions are placeholders.
SET IDENTITY_INSERT [dbo].[TipoComando] ON;
INSERT INTO [dbo].[TipoComando] ([tipocomandoID], [descricao]) VALUES
    (1, 'Tipo de comando 1'),
    (2, 'Tipo de comando 2');
SET IDENTITY_INSERT [dbo].[TipoComando] OFF;
GO
CREATE PROCEDURE [dbo].[InserirProtocolo]
    @designacao varchar(100),
    @handler int
AS
BEGIN
    INSERT INTO [Protocolo] ([designacao], [handler]) VALUES (@designacao, @handler);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarProtocolo]
    @ID int
AS
BEGIN
    DELETE FROM [Protocolo] WHERE [protocoloID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarProtocolo]
    @protocoloID int,
    @designacao varchar(100),
    @handler int
AS
BEGIN
    UPDATE [Protocolo] SET [designacao] = @designacao, [handler] = @handler WHERE [protocoloID] = @protocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirTipoComando]
    @descricao varchar(100)
AS
BEGIN
    INSERT INTO [TipoComando] ([descricao]) VALUES (@descricao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarTipoComando]
    @ID int
AS
BEGIN
    DELETE FROM [TipoComando] WHERE [tipocomandoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarTipoComando]
    @tipocomandoID int,
    @descricao varchar(100)
AS
BEGIN
    UPDATE [TipoComando] SET [descricao] = @descricao WHERE [tipocomandoID] = @tipocomandoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirComando]
    @ID int OUTPUT,
    @protocoloID int,
    @tipoComandoID int,
    @designacao varchar(100),
    @nomeDisplay varchar(100),
    @comandoStr varchar(500),
    @exemplo varchar(500)
AS
BEGIN
    INSERT INTO [Comando] ([protocoloID], [tipocomandoID], [designacao], [nomeDisplay], [comandoStr], [exemplo])
    VALUES (@protocoloID, @tipoComandoID, @designacao, @nomeDisplay, @comandoStr, @exemplo);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ApagarComando]
    @comandoID int,
    @protocoloID int
AS
BEGIN
    DELETE FROM [Comando] WHERE [comandoID] = @comandoID AND [protocoloID] = @protocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarComando]
    @comandoID int,
    @protocoloID int,
    @tipoComandoID int,
    @designacao varchar(100),
    @nomeDisplay varchar(100),
    @comandoStr varchar(500),
    @exemplo varchar(500)
AS
BEGIN
    UPDATE [Comando] SET [tipocomandoID] = @tipoComandoID, [designacao] = @designacao, [nomeDisplay] = @nomeDisplay,
        [comandoStr] = @comandoStr, [exemplo] = @exemplo
    WHERE [comandoID] = @comandoID AND [protocoloID] = @protocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirParametro]
    @comandoID int,
    @protocoloID int,
    @nome varchar(100),
    @valorPorDefeito varchar(100),
    @TipoDado int,
    @descricao varchar(500)
AS
BEGIN
    INSERT INTO [Parametro] ([comandoID], [protocoloID], [nome], [valorPorDefeito], [tipoDado], [descricao])
    VALUES (@comandoID, @protocoloID, @nome, @valorPorDefeito, @TipoDado, @descricao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarParametro]
    @parametroID int,
    @comandoID int,
    @protocoloID int
AS
BEGIN
    DELETE FROM [Parametro] WHERE [parametroID] = @parametroID AND [comandoID] = @comandoID AND [protocoloID] = @protocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarParametro]
    @parametroID int,
    @comandoID int,
    @protocoloID int,
    @nome varchar(100),
    @valorPorDefeito varchar(100),
    @TipoDado int,
    @Descricao varchar(500)
AS
BEGIN
    UPDATE [Parametro] SET [nome] = @nome, [valorPorDefeito] = @valorPorDefeito, [tipoDado] = @TipoDado, [descricao] = @Descricao
    WHERE [parametroID] = @parametroID AND [comandoID] = @comandoID AND [protocoloID] = @protocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirListaConfiguracoes]
    @ProtocoloID int,
    @GrupoOperadorID int,
    @Nome varchar(100)
AS
BEGIN
    INSERT INTO [ListaConfiguracoes] ([protocoloID], [GrupoOperadorID], [Nome]) VALUES (@ProtocoloID, @GrupoOperadorID, @Nome);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarListaConfiguracoes]
    @ListaID int,
    @ProtocoloID int
AS
BEGIN
    DELETE FROM [ListaConfiguracoes] WHERE [listaID] = @ListaID AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarListaConfiguracoes]
    @ListaID int,
    @ProtocoloID int,
    @GrupoOperadorID int,
    @Nome varchar(100)
AS
BEGIN
    UPDATE [ListaConfiguracoes] SET [GrupoOperadorID] = @GrupoOperadorID, [Nome] = @Nome
    WHERE [listaID] = @ListaID AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirConfiguracaoComando]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int
AS
BEGIN
    INSERT INTO [ConfiguracaoComando] ([listaID], [comandoID], [protocoloID]) VALUES (@ListaID, @ComandoID, @ProtocoloID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarConfiguracaoComando]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int
AS
BEGIN
    DELETE FROM [ConfiguracaoComando] WHERE [listaID] = @ListaID AND [comandoID] = @ComandoID AND [protocoloID] = @ProtocoloID;
    RETURN @@ROWCOUNT;
END
GO
-- The three parameters are the whole key, so there is nothing to change: 1 when the command is
-- in the list (SafeUpdateWithParameters then rewrites its parameters), 0 when it is not.
CREATE PROCEDURE [dbo].[ActualizarConfiguracaoComando]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int
AS
BEGIN
    IF EXISTS (SELECT 1 FROM [ConfiguracaoComando] WHERE [listaID] = @ListaID AND [comandoID] = @ComandoID AND [protocoloID] = @ProtocoloID)
        RETURN 1;
    RETURN 0;
END
GO
CREATE PROCEDURE [dbo].[InserirConfiguracaoParametro]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int,
    @Valor varchar(100)
AS
BEGIN
    INSERT INTO [ConfiguracaoParametro] ([listaID], [comandoID], [protocoloID], [parametroID], [valor])
    VALUES (@ListaID, @ComandoID, @ProtocoloID, @ParametroID, @Valor);
    RETURN @@ROWCOUNT;
END
GO
-- 1 when the row was deleted, 0 when there was none: DALConfiguracaoParametro.Delete reports 0
-- as NotDeletedException, and SafeUpdateWithParameters deletes and re-inserts parameters that
-- are already in the list.
CREATE PROCEDURE [dbo].[ApagarConfiguracaoParametro]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int
AS
BEGIN
    DELETE FROM [ConfiguracaoParametro]
    WHERE [listaID] = @ListaID AND [comandoID] = @ComandoID AND [protocoloID] = @ProtocoloID AND [parametroID] = @ParametroID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarConfiguracaoParametro]
    @ListaID int,
    @ComandoID int,
    @ProtocoloID int,
    @ParametroID int,
    @Valor varchar(100)
AS
BEGIN
    UPDATE [ConfiguracaoParametro] SET [valor] = @Valor
    WHERE [listaID] = @ListaID AND [comandoID] = @ComandoID AND [protocoloID] = @ProtocoloID AND [parametroID] = @ParametroID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirPendente]
    @provaID int,
    @modoSaida int,
    @protocoloID int,
    @destino varchar(100),
    @comando varchar(500),
    @data datetime,
    @tipoComando int
AS
BEGIN
    INSERT INTO [Pendente] ([ProvaID], [modoSaida], [protocoloID], [destino], [comando], [data], [tipoComandoID])
    VALUES (@provaID, @modoSaida, @protocoloID, @destino, @comando, @data, @tipoComando);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarPendente]
    @provaID int,
    @pendenteID int
AS
BEGIN
    DELETE FROM [Pendente] WHERE [ProvaID] = @provaID AND [PendenteID] = @pendenteID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarPendente]
    @provaID int,
    @pendenteID int,
    @modoSaida int,
    @protocoloID int,
    @destino varchar(100),
    @comando varchar(500),
    @data datetime,
    @tipoComando int
AS
BEGIN
    UPDATE [Pendente] SET [modoSaida] = @modoSaida, [protocoloID] = @protocoloID, [destino] = @destino,
        [comando] = @comando, [data] = @data, [tipoComandoID] = @tipoComando
    WHERE [ProvaID] = @provaID AND [PendenteID] = @pendenteID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirLogComunicacao]
    @ProvaID int,
    @EtapaID int,
    @datai datetime,
    @dataf datetime,
    @numTelefone varchar(50),
    @veiculoID int,
    @tipocomandoid int,
    @comandoenviado varchar(500),
    @tipocomunicacaoid int,
    @comandorecebido varchar(500),
    @sucesso bit,
    @ID int OUTPUT
AS
BEGIN
    INSERT INTO [LogComunicacao] ([provaid], [etapaid], [datai], [dataf], [numTelefone], [veiculoID], [comandoenviado],
        [tipocomunicacaoid], [comandorecebido], [sucesso], [tipocomandoID])
    VALUES (@ProvaID, @EtapaID, @datai, @dataf, @numTelefone, @veiculoID, @comandoenviado,
        @tipocomunicacaoid, @comandorecebido, @sucesso, @tipocomandoid);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @ID = SCOPE_IDENTITY();
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ApagarLogComunicacao]
    @LogComunicacaoID int,
    @ProvaID int,
    @EtapaID int
AS
BEGIN
    DELETE FROM [LogComunicacao] WHERE [LogComunicacaoid] = @LogComunicacaoID AND [provaid] = @ProvaID AND [etapaid] = @EtapaID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarLogComunicacao]
    @LogComunicacaoID int,
    @ProvaID int,
    @EtapaID int,
    @datai datetime,
    @dataf datetime,
    @numTelefone varchar(50),
    @veiculoID int,
    @tipocomandoid int,
    @comandoenviado varchar(500),
    @tipocomunicacaoid int,
    @comandorecebido varchar(500),
    @sucesso bit
AS
BEGIN
    UPDATE [LogComunicacao] SET [provaid] = @ProvaID, [etapaid] = @EtapaID, [datai] = @datai, [dataf] = @dataf,
        [numTelefone] = @numTelefone, [veiculoID] = @veiculoID, [comandoenviado] = @comandoenviado,
        [tipocomunicacaoid] = @tipocomunicacaoid, [comandorecebido] = @comandorecebido, [sucesso] = @sucesso,
        [tipocomandoID] = @tipocomandoid
    WHERE [LogComunicacaoid] = @LogComunicacaoID;
    RETURN @@ROWCOUNT;
END
GO
