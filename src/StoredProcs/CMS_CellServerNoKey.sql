CREATE PROCEDURE [dbo].[CMS_CellServerNoKey]
    @Table nvarchar(512),
    @WHERE nvarchar(max),
    @Column nvarchar(256)
AS
BEGIN
    -- The value of one cell: column @Column of the first row of @Table (aliased MT) that matches @WHERE.
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max);
    SET @sql = N'SELECT TOP 1 MT.' + QUOTENAME(@Column) + N' FROM ' + @Table + N' MT';
    IF LEN(ISNULL(@WHERE, N'')) > 0 SET @sql = @sql + N' WHERE ' + @WHERE;
    EXEC sp_executesql @sql;
END
