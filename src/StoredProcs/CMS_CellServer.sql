CREATE PROCEDURE [dbo].[CMS_CellServer]
    @Table nvarchar(512),
    @PK nvarchar(256),
    @PKValue nvarchar(4000),
    @Column nvarchar(256)
AS
BEGIN
    -- The value of one cell: column @Column of the row of @Table whose key @PK equals @PKValue.
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max);
    SET @sql = N'SELECT ' + QUOTENAME(@Column) + N' FROM ' + @Table + N' WHERE ' + QUOTENAME(@PK) + N' = @PKValue';
    EXEC sp_executesql @sql, N'@PKValue nvarchar(4000)', @PKValue = @PKValue;
END
