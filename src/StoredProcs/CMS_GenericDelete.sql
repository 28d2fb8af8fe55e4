CREATE PROCEDURE [dbo].[CMS_GenericDelete]
    @Table nvarchar(512),
    @PK nvarchar(256),
    @PKValues nvarchar(max)
AS
BEGIN
    -- Deletes the rows of @Table whose key @PK is in @PKValues, the CMS's quoted list ('1','2').
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max);
    SET @sql = N'DELETE FROM ' + @Table + N' WHERE ' + QUOTENAME(@PK) + N' IN (' + @PKValues + N')';
    EXEC sp_executesql @sql;
END
