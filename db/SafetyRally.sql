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
