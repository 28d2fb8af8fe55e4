-- A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
-- The sample database: T-SQL that SQL Server itself would take.

CREATE TABLE [dbo].[Categories] (
    [CategoryID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CategoryName] nvarchar(50) NOT NULL,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[Products] (
    [ProductID] int IDENTITY(1,1) NOT NULL,
    [ProductName] nvarchar(100) NOT NULL,
    [CategoryID] int NULL,
    [UnitPrice] money NULL,
    [UnitsInStock] smallint NOT NULL DEFAULT (0),
    [Weight] float NULL,
    [Discontinued] bit NOT NULL DEFAULT (0),
    [Added] datetime NOT NULL DEFAULT (getdate()),
    [Code] uniqueidentifier NULL,
    [Picture] varbinary(max) NULL,
    CONSTRAINT [PK_Products] PRIMARY KEY CLUSTERED ([ProductID] ASC),
    CONSTRAINT [FK_Products_Categories] FOREIGN KEY ([CategoryID]) REFERENCES [dbo].[Categories] ([CategoryID])
)
GO

-- A table without a primary key
CREATE TABLE [dbo].[Notes] (
    [Author] nvarchar(50) NOT NULL,
    [Body] nvarchar(500) NULL,
    [Rating] decimal(5, 2) NULL,
    [Written] datetime NULL
)
GO

CREATE TABLE [dbo].[Roles] (
    [RoleID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RoleName] nvarchar(50) NOT NULL
)
GO

CREATE TABLE [dbo].[Users] (
    [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(50) NOT NULL,
    [Password] nvarchar(50) NOT NULL,
    [Email] nvarchar(100) NULL
)
GO

CREATE TABLE [dbo].[UserRoles] (
    [UserID] int NOT NULL REFERENCES [dbo].[Users] ([UserID]),
    [RoleID] int NOT NULL REFERENCES [dbo].[Roles] ([RoleID]),
    CONSTRAINT [PK_UserRoles] PRIMARY KEY ([UserID], [RoleID])
)
GO

CREATE VIEW [dbo].[ProductList]
AS
SELECT P.[ProductID], P.[ProductName], C.[CategoryName], P.[UnitPrice], P.[Discontinued]
FROM [dbo].[Products] P
LEFT JOIN [dbo].[Categories] C ON C.[CategoryID] = P.[CategoryID]
GO

CREATE PROCEDURE [dbo].[ProductsByCategory]
    @CategoryID int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT [ProductID], [ProductName], [UnitPrice]
    FROM [dbo].[Products]
    WHERE [CategoryID] = @CategoryID
    ORDER BY [ProductName];
END
GO

CREATE PROCEDURE [dbo].[CountProducts]
    @CategoryID int,
    @Total int OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @Total = COUNT(*) FROM [dbo].[Products] WHERE [CategoryID] = @CategoryID;
    IF @Total = 0
        RETURN 1;
    RETURN 0;
END
GO

INSERT INTO [dbo].[Categories] ([CategoryName], [Description]) VALUES (N'Beverages', N'Soft drinks, coffees, teas, beers, and ales');
INSERT INTO [dbo].[Categories] ([CategoryName], [Description]) VALUES (N'Condiments', N'Sweet and savory sauces, relishes, spreads, and seasonings');
INSERT INTO [dbo].[Categories] ([CategoryName], [Description]) VALUES (N'Produce', NULL);
GO

INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Weight], [Discontinued], [Added], [Code], [Picture])
VALUES (N'Chai', 1, 18.00, 39, 0.5, 0, '2024-01-15 09:30:00', 'F9168C5E-CEB2-4FAA-B6BF-329BF39FA1E4', 0x89504E470D0A1A0A);
INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Weight], [Discontinued], [Added])
VALUES (N'Chang', 1, 19.00, 17, 0.75, 0, '2024-02-01 14:00:00');
INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Discontinued], [Added])
VALUES (N'Aniseed Syrup', 2, 10.00, 13, 0, '2024-03-10 08:15:00');
INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Discontinued], [Added])
VALUES (N'Chef Anton''s Cajun Seasoning', 2, 22.00, 53, 1, '2024-03-11 10:00:00');
INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Discontinued], [Added])
VALUES (N'Grandma''s Boysenberry Spread', 2, 25.00, 120, 0, '2024-04-20 16:45:00');
INSERT INTO [dbo].[Products] ([ProductName], [CategoryID], [UnitPrice], [UnitsInStock], [Discontinued], [Added])
VALUES (N'Uncle Bob''s Organic Dried Pears', NULL, 30.00, 15, 0, '2024-05-05 12:00:00');
GO

INSERT INTO [dbo].[Notes] ([Author], [Body], [Rating], [Written]) VALUES (N'alice', N'Restock Chai before the summer.', 4.50, '2024-06-01 09:00:00');
INSERT INTO [dbo].[Notes] ([Author], [Body], [Rating], [Written]) VALUES (N'bob', N'Pears sell well.', 3.25, '2024-06-02 11:30:00');
INSERT INTO [dbo].[Notes] ([Author], [Body], [Rating], [Written]) VALUES (N'bob', NULL, NULL, NULL);
GO

INSERT INTO [dbo].[Roles] ([RoleName]) VALUES (N'Admin');
INSERT INTO [dbo].[Roles] ([RoleName]) VALUES (N'Editor');
INSERT INTO [dbo].[Roles] ([RoleName]) VALUES (N'Viewer');
INSERT INTO [dbo].[Users] ([UserName], [Password], [Email]) VALUES (N'alice', N'secret', N'alice@example.com');
INSERT INTO [dbo].[Users] ([UserName], [Password], [Email]) VALUES (N'bob', N'builder', N'bob@example.com');
INSERT INTO [dbo].[UserRoles] ([UserID], [RoleID]) VALUES (1, 1);
INSERT INTO [dbo].[UserRoles] ([UserID], [RoleID]) VALUES (1, 2);
INSERT INTO [dbo].[UserRoles] ([UserID], [RoleID]) VALUES (2, 3);
GO
