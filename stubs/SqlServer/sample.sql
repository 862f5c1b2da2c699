-- Sample database for the SQL Server stand-in: related tables, a two-column primary key, an
-- identity column, nullable and not-null columns, a column description and one view.
CREATE TABLE [dbo].[Customers] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(100) NOT NULL,
    [Email] varchar(200) NULL,
    [CreatedOn] datetime NOT NULL
);
GO
CREATE TABLE [dbo].[Products] (
    [Id] int NOT NULL PRIMARY KEY,
    [Title] nvarchar(50) NOT NULL,
    [Price] decimal(18,2) NULL,
    [InStock] bit NOT NULL
);
GO
CREATE TABLE [dbo].[Orders] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [CustomerId] int NOT NULL,
    [PlacedOn] datetime NULL,
    CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([Id]),
    CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id])
);
GO
CREATE TABLE [dbo].[OrderLines] (
    [OrderId] int NOT NULL REFERENCES [dbo].[Orders] ([Id]),
    [ProductId] int NOT NULL REFERENCES [dbo].[Products] ([Id]),
    [Quantity] smallint NOT NULL,
    [Note] nvarchar(max) NULL,
    CONSTRAINT [PK_OrderLines] PRIMARY KEY ([OrderId], [ProductId])
);
GO
CREATE VIEW [dbo].[CustomerOrders] AS
    SELECT c.[Name], o.[Id], o.[PlacedOn] FROM [Customers] c JOIN [Orders] o ON o.[CustomerId] = c.[Id];
GO
EXEC sp_addextendedproperty 'MS_Description', 'Number of items ordered', 'user', 'dbo', 'table', 'OrderLines', 'column', 'Quantity';
GO
