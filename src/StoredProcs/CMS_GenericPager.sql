CREATE PROCEDURE [dbo].[CMS_GenericPager]
    @MainTable nvarchar(512),
    @Tables nvarchar(max),
    @Fields nvarchar(max),
    @PK nvarchar(256) = N'',
    @Sort nvarchar(4000) = N'',
    @Filter nvarchar(max) = N'',
    @PageNumber int = 1,
    @PageSize int = 10
AS
BEGIN
    -- One page of rows of @Tables (the main table aliased MT), then a row with TotalRows.
    -- Table, field and sort names and the filter are the CMS's own text; the page bounds go in as parameters.
    SET NOCOUNT ON;
    DECLARE @Where nvarchar(max), @OrderBy nvarchar(max), @Skip int, @TotalRows int, @sql nvarchar(max);

    IF @PageNumber IS NULL OR @PageNumber < 1 SET @PageNumber = 1;
    IF @PageSize IS NULL OR @PageSize < 1 SET @PageSize = 10;
    SET @Skip = (@PageNumber - 1) * @PageSize;

    SET @Where = N'';
    IF LEN(ISNULL(@Filter, N'')) > 0 SET @Where = N' WHERE ' + @Filter;

    SET @OrderBy = ISNULL(@Sort, N'');
    IF LEN(@OrderBy) = 0
    BEGIN
        IF LEN(ISNULL(@PK, N'')) > 0
            SET @OrderBy = N'MT.' + QUOTENAME(@PK);
        ELSE
            SET @OrderBy = N'(SELECT NULL)';
    END

    SET @sql = N'SELECT ' + @Fields + N' FROM ' + @Tables + @Where + N' ORDER BY ' + @OrderBy
        + N' OFFSET @Skip ROWS FETCH NEXT @PageSize ROWS ONLY';
    EXEC sp_executesql @sql, N'@Skip int, @PageSize int', @Skip = @Skip, @PageSize = @PageSize;

    SET @sql = N'SELECT @Total = COUNT(*) FROM ' + @Tables + @Where;
    EXEC sp_executesql @sql, N'@Total int OUTPUT', @Total = @TotalRows OUTPUT;

    SELECT @TotalRows AS TotalRows;
END
