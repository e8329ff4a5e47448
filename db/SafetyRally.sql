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
-- Drivers, teams, vehicles and staff (src/Pilotos, src/RecursosHumanos)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[CategoriaVeiculo] (
    [categoriaVeiculoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [categoria] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Equipa] (
    [equipaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nome] varchar(100) NULL,
    [empresa] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[MarcaVeiculo] (
    [marcaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Veiculo] (
    [veiculoID] int NOT NULL PRIMARY KEY,
    [marcaid] int NULL,
    [categoriaVeiculoID] int NULL
);
GO
-- A person is a driver (Piloto) or a member of staff (Funcionario); both share its key.
CREATE TABLE [dbo].[Pessoa] (
    [pessoaID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [nome] varchar(100) NULL,
    [bi] varchar(20) NULL,
    [contribuinte] varchar(20) NULL,
    [morada] varchar(200) NULL,
    [telefone] varchar(30) NULL
);
GO
CREATE TABLE [dbo].[Piloto] (
    [PessoaID] int NOT NULL PRIMARY KEY,
    [numPiloto] varchar(20) NULL,
    [ultimaEquipa] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Funcionario] (
    [PessoaID] int NOT NULL PRIMARY KEY,
    [numFuncionario] varchar(20) NULL,
    [dataContratacao] datetime NULL
);
GO
CREATE TABLE [dbo].[Funcao] (
    [funcaoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL,
    [nivelPermissao] int NULL
);
GO
CREATE TABLE [dbo].[TipoContacto] (
    [tipoContactoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [designacao] varchar(100) NULL
);
GO
CREATE TABLE [dbo].[Contacto] (
    [pessoaID] int NOT NULL,
    [contactoID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [valor] varchar(100) NULL,
    [tipoContactoID] int NULL
);
GO
-- The vehicle with id 0 stands for "no vehicle"; GetVeiculosNotInProva always lists it.
INSERT INTO [dbo].[Veiculo] ([veiculoID], [marcaid], [categoriaVeiculoID]) VALUES (0, NULL, NULL);
GO
-- The contact types; their ids are the values of TipoContactoEnum.
SET IDENTITY_INSERT [dbo].[TipoContacto] ON;
INSERT INTO [dbo].[TipoContacto] ([tipoContactoID], [designacao]) VALUES
    (1, 'Telefone'),
    (2, 'Telemóvel'),
    (3, 'Fax'),
    (4, 'Email');
SET IDENTITY_INSERT [dbo].[TipoContacto] OFF;
GO
CREATE PROCEDURE [dbo].[InserirCategoriaVeiculo]
    @categoria varchar(100)
AS
BEGIN
    INSERT INTO [CategoriaVeiculo] ([categoria]) VALUES (@categoria);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarCategoriaVeiculo]
    @ID int
AS
BEGIN
    DELETE FROM [CategoriaVeiculo] WHERE [categoriaVeiculoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarCategoriaVeiculo]
    @ID int,
    @categoria varchar(100)
AS
BEGIN
    UPDATE [CategoriaVeiculo] SET [categoria] = @categoria WHERE [categoriaVeiculoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirEquipa]
    @nome varchar(100),
    @empresa varchar(100)
AS
BEGIN
    INSERT INTO [Equipa] ([nome], [empresa]) VALUES (@nome, @empresa);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarEquipa]
    @ID int
AS
BEGIN
    DELETE FROM [Equipa] WHERE [equipaID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarEquipa]
    @id int,
    @nome varchar(100),
    @empresa varchar(100)
AS
BEGIN
    UPDATE [Equipa] SET [nome] = @nome, [empresa] = @empresa WHERE [equipaID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirMarcaVeiculo]
    @designacao varchar(100)
AS
BEGIN
    INSERT INTO [MarcaVeiculo] ([designacao]) VALUES (@designacao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarMarcaVeiculo]
    @ID int
AS
BEGIN
    DELETE FROM [MarcaVeiculo] WHERE [marcaID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarMarcaVeiculo]
    @ID int,
    @designacao varchar(100)
AS
BEGIN
    UPDATE [MarcaVeiculo] SET [designacao] = @designacao WHERE [marcaID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirVeiculo]
    @veiculoID int,
    @marcaID int,
    @categoriaVeiculoID int
AS
BEGIN
    INSERT INTO [Veiculo] ([veiculoID], [marcaid], [categoriaVeiculoID]) VALUES (@veiculoID, @marcaID, @categoriaVeiculoID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarVeiculo]
    @ID int
AS
BEGIN
    DELETE FROM [Veiculo] WHERE [veiculoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarVeiculo]
    @ID int,
    @marcaID int,
    @categoriaVeiculoID int
AS
BEGIN
    UPDATE [Veiculo] SET [marcaid] = @marcaID, [categoriaVeiculoID] = @categoriaVeiculoID WHERE [veiculoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirPiloto]
    @nome varchar(100),
    @bi varchar(20),
    @contribuinte varchar(20),
    @morada varchar(200),
    @telefone varchar(30),
    @numPiloto varchar(20)
AS
BEGIN
    DECLARE @pessoaID int;
    INSERT INTO [Pessoa] ([nome], [bi], [contribuinte], [morada], [telefone])
    VALUES (@nome, @bi, @contribuinte, @morada, @telefone);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @pessoaID = SCOPE_IDENTITY();
    INSERT INTO [Piloto] ([PessoaID], [numPiloto]) VALUES (@pessoaID, @numPiloto);
    RETURN @@ROWCOUNT;
END
GO
-- Deletes the driver and then the person, unless the person is also a member of staff.
CREATE PROCEDURE [dbo].[ApagarPiloto]
    @ID int
AS
BEGIN
    DELETE FROM [Piloto] WHERE [PessoaID] = @ID;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [Pessoa] WHERE [pessoaID] = @ID AND NOT EXISTS (SELECT 1 FROM [Funcionario] WHERE [PessoaID] = @ID);
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarPiloto]
    @id int,
    @nome varchar(100),
    @bi varchar(20),
    @contribuinte varchar(20),
    @morada varchar(200),
    @telefone varchar(30),
    @numPiloto varchar(20)
AS
BEGIN
    UPDATE [Piloto] SET [numPiloto] = @numPiloto WHERE [PessoaID] = @id;
    IF @@ROWCOUNT <> 1 RETURN 0;
    UPDATE [Pessoa] SET [nome] = @nome, [bi] = @bi, [contribuinte] = @contribuinte, [morada] = @morada, [telefone] = @telefone
    WHERE [pessoaID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirFuncionario]
    @nome varchar(100),
    @bi varchar(20),
    @contribuinte varchar(20),
    @morada varchar(200),
    @telefone varchar(30),
    @numFuncionario varchar(20),
    @dataContratacao datetime
AS
BEGIN
    DECLARE @pessoaID int;
    INSERT INTO [Pessoa] ([nome], [bi], [contribuinte], [morada], [telefone])
    VALUES (@nome, @bi, @contribuinte, @morada, @telefone);
    IF @@ROWCOUNT <> 1 RETURN 0;
    SET @pessoaID = SCOPE_IDENTITY();
    INSERT INTO [Funcionario] ([PessoaID], [numFuncionario], [dataContratacao]) VALUES (@pessoaID, @numFuncionario, @dataContratacao);
    RETURN @@ROWCOUNT;
END
GO
-- Deletes the member of staff and then the person, unless the person is also a driver.
CREATE PROCEDURE [dbo].[ApagarFuncionario]
    @ID int
AS
BEGIN
    DELETE FROM [Funcionario] WHERE [PessoaID] = @ID;
    IF @@ROWCOUNT <> 1 RETURN 0;
    DELETE FROM [Pessoa] WHERE [pessoaID] = @ID AND NOT EXISTS (SELECT 1 FROM [Piloto] WHERE [PessoaID] = @ID);
    RETURN 1;
END
GO
CREATE PROCEDURE [dbo].[ActualizarFuncionario]
    @id int,
    @nome varchar(100),
    @bi varchar(20),
    @contribuinte varchar(20),
    @morada varchar(200),
    @telefone varchar(30),
    @numFuncionario varchar(20),
    @dataContratacao datetime
AS
BEGIN
    UPDATE [Funcionario] SET [numFuncionario] = @numFuncionario, [dataContratacao] = @dataContratacao WHERE [PessoaID] = @id;
    IF @@ROWCOUNT <> 1 RETURN 0;
    UPDATE [Pessoa] SET [nome] = @nome, [bi] = @bi, [contribuinte] = @contribuinte, [morada] = @morada, [telefone] = @telefone
    WHERE [pessoaID] = @id;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirFuncao]
    @designacao varchar(100),
    @nivelpermissao int
AS
BEGIN
    INSERT INTO [Funcao] ([designacao], [nivelPermissao]) VALUES (@designacao, @nivelpermissao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarFuncao]
    @ID int
AS
BEGIN
    DELETE FROM [Funcao] WHERE [funcaoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarFuncao]
    @funcaoID int,
    @designacao varchar(100),
    @nivelpermissao int
AS
BEGIN
    UPDATE [Funcao] SET [designacao] = @designacao, [nivelPermissao] = @nivelpermissao WHERE [funcaoID] = @funcaoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirTipoContacto]
    @designacao varchar(100)
AS
BEGIN
    INSERT INTO [TipoContacto] ([designacao]) VALUES (@designacao);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarTipoContacto]
    @ID int
AS
BEGIN
    DELETE FROM [TipoContacto] WHERE [tipoContactoID] = @ID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarTipoContacto]
    @tipoContactoID int,
    @designacao varchar(100)
AS
BEGIN
    UPDATE [TipoContacto] SET [designacao] = @designacao WHERE [tipoContactoID] = @tipoContactoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[InserirContacto]
    @pessoaID int,
    @valor varchar(100),
    @tipoContactoID int
AS
BEGIN
    INSERT INTO [Contacto] ([pessoaID], [valor], [tipoContactoID]) VALUES (@pessoaID, @valor, @tipoContactoID);
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ApagarContacto]
    @pessoaID int,
    @contactoID int
AS
BEGIN
    DELETE FROM [Contacto] WHERE [pessoaID] = @pessoaID AND [contactoID] = @contactoID;
    RETURN @@ROWCOUNT;
END
GO
CREATE PROCEDURE [dbo].[ActualizarContacto]
    @pessoaID int,
    @contactoID int,
    @valor varchar(100),
    @tipoContactoID int
AS
BEGIN
    UPDATE [Contacto] SET [valor] = @valor, [tipoContactoID] = @tipoContactoID
    WHERE [pessoaID] = @pessoaID AND [contactoID] = @contactoID;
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

-- Stages, read by the GPS queries (also needed by Provas)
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

-- SIM cards in the devices' groups, a box looked up by the number an SMS came from (also needed by Cartoes)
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

-- ---------------------------------------------------------------------------------------------
-- Routes, markers, radar zones and infractions (src/Rotas: DALRotaRaw, DALRota, DALMarco,
-- DALZonaRadar, DALGrupoImagem, DALTipoInfraccao, DALInfraccao)
-- ---------------------------------------------------------------------------------------------
CREATE TABLE [dbo].[GrupoImagem] (
    [grupoimagemid] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [caminho] varchar(255) NULL,
    [descricao] varchar(255) NULL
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
    [pin] varchar(20) NULL,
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
-- satellites), with the time of that position and the vehicle's participation state.
CREATE VIEW [dbo].[ultimasPosicoesSemGPS] AS
WITH [Posicoes] AS (
    SELECT [provaID], [etapaID], [veiculoID], [data], [satelites] FROM [RotaGPS]
    UNION ALL
    SELECT [provaID], [etapaID], [veiculoID], [data], [satelites] FROM [RotaSMS]
)
SELECT x.[provaID] AS [provaid], x.[etapaID] AS [etapaid], x.[veiculoID] AS [veiculoid], MAX(x.[data]) AS [data],
    p.[estadoParticipacaoID] AS [estadoparticipacaoid]
FROM [Posicoes] x
JOIN [ParticipacaoProva] p ON p.[ProvaID] = x.[provaID] AND p.[VeiculoID] = x.[veiculoID]
WHERE ISNULL(x.[satelites], 0) = 0
    AND NOT EXISTS (SELECT 1 FROM [Posicoes] y
        WHERE y.[provaID] = x.[provaID] AND y.[etapaID] = x.[etapaID] AND y.[veiculoID] = x.[veiculoID]
            AND y.[data] > x.[data])
GROUP BY x.[provaID], x.[etapaID], x.[veiculoID], p.[estadoParticipacaoID];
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
