CREATE PROCEDURE [dbo].[CMS_GenericDeleteNoKey]
    @Table nvarchar(512),
    @WHERE nvarchar(max)
AS
BEGIN
    -- Deletes the rows of @Table (aliased MT) that match the CMS's condition @WHERE.
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max);
    IF LEN(ISNULL(@WHERE, N'')) = 0
    BEGIN
        RAISERROR(N'A condition is required to delete from a table without a key.', 16, 1);
        RETURN 1;
    END
    SET @sql = N'DELETE MT FROM ' + @Table + N' MT WHERE ' + @WHERE;
    EXEC sp_executesql @sql;
END
