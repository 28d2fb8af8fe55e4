<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Getting Started</title><link href="../css/styles/default.css" rel="stylesheet" type="text/css" /></head>
<body style="padding:12px">
<h2>Getting started</h2>
<p>The menu on the left lists the tables, views, stored procedures and pages that your roles let you use.</p>
<ul>
<li>Click a table or a view to open it: click a column heading to sort, use the arrows below the list to page, and <b>Search</b> to filter.</li>
<li><b>Detail</b> shows one row, <b>Edit</b> changes it, <b>Add</b> inserts a new one; tick rows and use <b>Delete checked</b> to remove them.</li>
<li><b>CSV</b> and <b>Excel</b> export the rows that match the search.</li>
<li>A stored procedure opens a form of its parameters; <b>Execute</b> runs it and shows its output values and result rows.</li>
<li>Arrange the open panels and save them as a panel set to open them together later.</li>
</ul>
</body>
</html>
