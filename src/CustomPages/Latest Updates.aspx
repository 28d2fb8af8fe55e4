<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Latest Updates</title><link href="../css/styles/default.css" rel="stylesheet" type="text/css" /></head>
<body style="padding:12px">
<h2>Latest updates</h2>
<p>Write the news of your site here for its users.</p>
</body>
</html>
