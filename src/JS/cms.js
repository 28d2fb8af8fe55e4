/* The main screen: the menu of the user's tables, views, procedures and pages, and a panel for each open object
   (grid with paging, sorting and search; detail; edit and insert forms; procedure form and result).
   GetSettings.aspx defines the Load... functions that fill the tables below with the constructors of this file. */

var htTables = new Hashtable(), htProcs = new Hashtable(), htPages = new Hashtable(), htCustomActions = new Hashtable(),
  htPanelSets = new Hashtable(), htPermissions = new Hashtable(), htProcPermissions = new Hashtable(), htPagePermissions = new Hashtable();
var Panels = new Hashtable(), PanelCount = 0, TopZ = 10;
var SVC = "CMSServer.asmx/";
var BINARYTYPES = /^(image|varbinary|binary|timestamp)$/, NOCOMPARE = /^(image|varbinary|binary|timestamp|text|ntext|xml|sql_variant)$/;
var NUMBERTYPES = /^(bigint|int|smallint|tinyint|decimal|numeric|float|real|money|smallmoney)$/;

/* ---- configuration constructors (argument order as SQLCMS.cs, Utility.cs, publish.aspx.cs and CMSServer.asmx.cs write them) ---- */

function TableConfig(name, displayName, a, b, c, pageSize, d, optimisticConcurrency, isView, primaryKey, color) {
  this.name = name;
  this.displayName = displayName;
  this.pageSize = Number(pageSize) || 10;
  this.oc = optimisticConcurrency == 1;
  this.isView = isView == 1;
  this.pk = primaryKey || "";
  this.color = color || "";
  this.Display = null;
}

function display(cols, types, displayAs, displayMethods, editMethods, show, detail, validate, children, searchMethods, maxLength) {
  this.cols = cols; this.types = types; this.displayAs = displayAs; this.displayMethods = displayMethods;
  this.editMethods = editMethods; this.show = show; this.detail = detail; this.validate = validate;
  this.children = children; this.searchMethods = searchMethods; this.maxLength = maxLength || [];
}

function ProcConfig(name, displayName, inMenu, color) {
  this.name = name; this.displayName = displayName; this.inMenu = inMenu == 1; this.color = color || ""; this.Parameters = null;
}

function parameters(names, types, show, validate, methods, displayAs, sizes) {
  this.names = names; this.types = types; this.show = show; this.validate = validate;
  this.methods = methods; this.displayAs = displayAs; this.sizes = sizes;
}

function UserPage(name, path) { this.name = name; this.path = path; }

/* type "1": run the procedure target with its parameter param set to the row's column; "2": open the address target with ?param=value. */
function CustomAction(target, param, type, table, column) {
  this.target = target; this.param = param; this.type = type; this.table = table; this.column = column;
}

function PanelSet(name, tables, filters, sorts, pages, sizes, w, h, x, y, p) {
  this.name = name; this.tables = tables; this.filters = filters; this.sorts = sorts; this.pages = pages;
  this.sizes = sizes; this.w = w; this.h = h; this.x = x; this.y = y; this.p = p;
}

function Permission(name, view, edit, add, del, detail, search) {
  this.name = name; this.view = view == 1; this.edit = edit == 1; this.add = add == 1;
  this.del = del == 1; this.detail = detail == 1; this.search = search == 1;
}
function ProcPermission(name, execute) { this.name = name; this.execute = execute == 1; }
function PagePermission(name, execute) { this.name = name; this.execute = execute == 1; }

/* ---- start ---- */

function Init() {
  var f = ["LoadTables", "LoadViews", "LoadProcedures", "LoadPages", "LoadCustomActions", "LoadPanelSets",
    "LoadPermissions", "LoadViewPermissions", "LoadProcPermissions", "LoadPagePermissions"];
  for (var i = 0; i < f.length; i++) {
    if (typeof window[f[i]] != "function") continue;
    try { window[f[i]](); } catch (e) { ShowMessage(f[i] + ": " + e.message, true); }
  }
  var l = GEID("loader");
  if (l) l.style.display = "none";
  GEID("lnkLogout").innerHTML = he(T("JS_logout"));
  GEID("lnkAdmin").innerHTML = he(T("JS_admin"));
  GEID("lnkAdmin").style.display = IsAdmin ? "" : "none";
  DrawMenu();
}

function Perm(name) { return htPermissions.get(name) || new Permission(name, 0, 0, 0, 0, 0, 0); }

function DrawMenu() {
  var s = "", groups = [["JS_tables", false], ["JS_views", true]];
  for (var g = 0; g < 2; g++) {
    var items = "";
    htTables.each(function (k, c) {
      if (c.isView == groups[g][1] && Perm(k).view)
        items += MenuItem("OpenObject('" + ja(k) + "')", c.displayName, c.color);
    });
    if (items) s += "<h3>" + he(T(groups[g][0])) + "</h3><ul>" + items + "</ul>";
  }
  var items = "";
  htProcs.each(function (k, c) {
    var p = htProcPermissions.get(k);
    if (p && p.execute) items += MenuItem("OpenProc('" + ja(k) + "')", c.displayName, c.color);
  });
  if (items) s += "<h3>" + he(T("JS_procedures")) + "</h3><ul>" + items + "</ul>";
  items = "";
  htPages.each(function (k, c) {
    var p = htPagePermissions.get(k);
    if (p && p.execute) items += MenuItem("OpenPage('" + ja(k) + "')", c.name, "");
  });
  if (items) s += "<h3>" + he(T("JS_pages")) + "</h3><ul>" + items + "</ul>";
  items = "";
  htPanelSets.each(function (k) {
    items += "<li><a onclick=\"OpenPanelSet('" + ja(k) + "')\">" + he(k) + "</a> <a class=\"del\" title=\"" + he(T("JS_delete")) + "\" onclick=\"DeletePanelSet('" + ja(k) + "')\">&#215;</a></li>";
  });
  s += "<h3>" + he(T("JS_panelsets")) + "</h3><ul>" + items + "<li><a class=\"cmd\" onclick=\"SavePanelSetPrompt()\">" + he(T("JS_savepanelset")) + "</a></li></ul>";
  items = "";
  htCustomActions.each(function (k) {
    items += "<li class=\"ca\">" + he(k) + " <a class=\"del\" title=\"" + he(T("JS_delete")) + "\" onclick=\"DeleteAction('" + ja(k) + "')\">&#215;</a></li>";
  });
  s += "<h3>" + he(T("JS_customactions")) + "</h3><ul>" + items + "<li><a class=\"cmd\" onclick=\"NewActionForm()\">" + he(T("JS_newaction")) + "</a></li></ul>";
  var st = STYLELIST.split(",");
  if (st.length > 1) {
    s += "<h3>" + he(T("JS_style")) + "</h3><select onchange=\"document.cookie='style='+this.value+';path=/';location.reload()\">";
    for (var i = 0; i < st.length; i++) s += "<option" + (st[i] == CurrentStyle ? " selected=\"selected\"" : "") + ">" + he(st[i]) + "</option>";
    s += "</select>";
  }
  GEID("menu").innerHTML = s;
}

function MenuItem(onclick, text, color) {
  return "<li><a onclick=\"" + onclick + "\"" + (color ? " style=\"border-left:4px solid " + he(color) + "\"" : "") + ">" + text + "</a></li>";
}

/* ---- panels ---- */

function NewPanel(kind, name, title, o) {
  o = o || {};
  var id = "p" + (++PanelCount), n = Panels.keys.length, main = GEID("main");
  var p = { id: id, kind: kind, name: name, filter: o.filter || "", sort: o.sort || "", page: o.page || 1, total: 0, data: null };
  var div = document.createElement("div");
  div.className = "panel";
  div.id = id;
  div.style.left = (o.x != null ? o.x : 10 + n * 24) + "px";
  div.style.top = (o.y != null ? o.y : 10 + n * 24) + "px";
  div.style.width = (o.w ? o.w : Math.max(400, main.clientWidth - 40 - n * 24)) + "px";
  if (o.h) div.style.height = o.h + "px";
  div.style.zIndex = ++TopZ;
  div.innerHTML = "<div class=\"ptitle\" onmousedown=\"DragPanel(event,'" + id + "')\"><span>" + title + "</span>"
    + "<a class=\"pclose\" title=\"" + he(T("JS_close")) + "\" onclick=\"ClosePanel('" + id + "')\">&#215;</a></div>"
    + "<div class=\"ptools\" id=\"" + id + "_tools\"></div><div class=\"psearch\" id=\"" + id + "_search\"></div><div class=\"pbody\" id=\"" + id + "_body\"></div>";
  div.onmousedown = function () { div.style.zIndex = ++TopZ; };
  main.appendChild(div);
  Panels.put(id, p);
  return p;
}

function ClosePanel(id) {
  var e = GEID(id);
  if (e) e.parentNode.removeChild(e);
  Panels.remove(id);
}

function DragPanel(ev, id) {
  if (ev.target.tagName == "A") return;
  var e = GEID(id), sx = ev.clientX - e.offsetLeft, sy = ev.clientY - e.offsetTop;
  e.style.zIndex = ++TopZ;
  function move(m) {
    e.style.left = Math.max(0, m.clientX - sx) + "px";
    e.style.top = Math.max(0, m.clientY - sy) + "px";
  }
  function up() { document.removeEventListener("mousemove", move); document.removeEventListener("mouseup", up); }
  document.addEventListener("mousemove", move);
  document.addEventListener("mouseup", up);
  ev.preventDefault();
}

function Body(p) { return GEID(p.id + "_body"); }

/* ---- tables and views ---- */

/* The columns of a table or view, from its display arrays: a linked column is followed by an entry
   for its display column, whose "type" describes the link (table, linked column, display column, ..., alias, '', source). */
function Cols(cfg) {
  if (cfg.columns) return cfg.columns;
  var D = cfg.Display, r = [];
  for (var i = 0; i < D.cols.length; i++) {
    var t = String(D.types[i]).split(","), prev = r[i - 1];
    var c = { i: i, name: D.cols[i], as: D.displayAs[i], dm: D.displayMethods[i], em: D.editMethods[i], sm: D.searchMethods[i],
      show: D.show[i] == "1", detail: D.detail[i] == "1", validate: D.validate[i] == "1" };
    if (prev && prev.linked && !prev.link) {
      prev.link = { table: t[0], col: t[1], disp: t[2], alias: t[4] };
      c.alias = true;
      c.src = prev;
      c.type = "nvarchar";
      var ft = htTables.get(t[0]);
      if (ft) Cols(ft).forEach(function (x) { if (x.name == t[2] && !x.alias) c.type = x.type; });
      c.expr = t[4].substring(0, t[4].indexOf("_")) + ".[" + t[2] + "]";
    } else {
      c.type = t[0]; c.nullable = t[1] == "1"; c.ins = t[2] == "1"; c.upd = t[3] == "1"; c.linked = t[4] == "1";
      c.expr = "MT.[" + c.name + "]";
    }
    r.push(c);
  }
  cfg.columns = r;
  return r;
}

function OpenObject(name, o) {
  var cfg = htTables.get(name);
  if (!cfg) return;
  var p = NewPanel(cfg.isView ? "view" : "table", name, cfg.displayName, o);
  p.cfg = cfg;
  p.perm = Perm(name);
  p.size = (o && o.size) || cfg.pageSize;
  var t = "<input type=\"button\" value=\"" + he(T("JS_refresh")) + "\" onclick=\"LoadGrid('" + p.id + "')\"/>";
  if (p.perm.search) t += "<input type=\"button\" value=\"" + he(T("JS_search")) + "\" onclick=\"ToggleSearch('" + p.id + "')\"/>";
  if (p.perm.add && !cfg.isView) t += "<input type=\"button\" value=\"" + he(T("JS_add")) + "\" onclick=\"ShowForm('" + p.id + "',null)\"/>";
  if (p.perm.del && !cfg.isView) {
    if (cfg.pk) t += "<input type=\"button\" value=\"" + he(T("JS_deletechecked")) + "\" onclick=\"DeleteChecked('" + p.id + "')\"/>";
    else t += "<input type=\"button\" value=\"" + he(T("JS_deleteall")) + "\" onclick=\"DeleteAllMatching('" + p.id + "')\"/>";
  }
  t += "<input type=\"button\" value=\"CSV\" title=\"" + he(T("JS_export")) + "\" onclick=\"ExportData('" + p.id + "','csv')\"/>"
    + "<input type=\"button\" value=\"Excel\" title=\"" + he(T("JS_export")) + "\" onclick=\"ExportData('" + p.id + "','xls')\"/>";
  GEID(p.id + "_tools").innerHTML = t;
  if (p.perm.search) DrawSearch(p);
  LoadGrid(p.id);
  return p;
}

function LoadGrid(id) {
  var p = Panels.get(id);
  if (!p) return;
  p.mode = "grid";
  var a = { Filter: p.filter, Sort: p.sort, PageNumber: p.page, PageSize: p.size };
  if (p.cfg.isView) { a.ViewName = p.name; CallServer(SVC + "GetView", a, p); }
  else { a.TableName = p.name; CallServer(SVC + "GetTable", a, p); }
}

/* The data of an answer: one array per column, its name first. */
function DataMap(data) {
  var m = { _rows: data && data.length ? data[0].length - 1 : 0 };
  for (var i = 0; data && i < data.length; i++) m[data[i][0]] = data[i];
  return m;
}
function V(m, name, r) { return m[name] ? m[name][r + 1] : ""; }

function Show(c, val, obj, pk) {
  var ind = c.i, objecttype = c.type, col = c.name;
  if (!c.dm) return he(val);
  try { return eval(c.dm); } catch (e) { return he(val); }
}

function RenderTable(Response, d, p) {
  if (!p || !Panels.get(p.id)) return;
  p.data = Response;
  p.total = d.TotalRows;
  DrawGrid(p);
}

function DrawGrid(p) {
  var cfg = p.cfg, cols = Cols(cfg), m = DataMap(p.data), keyed = cfg.pk && !cfg.isView;
  var chk = keyed && p.perm.del, s = "<table class=\"grid\"><thead><tr>";
  if (chk) s += "<th class=\"chk\"><input type=\"checkbox\" onclick=\"CheckAll('" + p.id + "',this.checked)\"/></th>";
  cols.forEach(function (c) {
    if (!c.show) return;
    var dir = p.sort == c.expr + " ASC" ? " &#9650;" : p.sort == c.expr + " DESC" ? " &#9660;" : "";
    s += "<th onclick=\"SortBy('" + p.id + "'," + c.i + ")\">" + c.as + dir + "</th>";
  });
  s += "<th></th></tr></thead><tbody>";
  for (var r = 0; r < m._rows; r++) {
    var pk = keyed ? V(m, cfg.pk, r) : "";
    s += "<tr class=\"" + (r % 2 ? "row2" : "row1") + "\">";
    if (chk) s += "<td class=\"chk\"><input type=\"checkbox\" class=\"rowchk\" value=\"" + r + "\"/></td>";
    cols.forEach(function (c) { if (c.show) s += "<td>" + Show(c, V(m, c.name, r), p.name, pk) + "</td>"; });
    s += "<td class=\"acts\">" + RowActions(p, r, m) + "</td></tr>";
  }
  if (m._rows == 0) s += "<tr><td colspan=\"99\" class=\"empty\">" + he(T("JS_norows")) + "</td></tr>";
  s += "</tbody></table>" + Pager(p);
  Body(p).innerHTML = s;
}

function RowActions(p, r, m) {
  var s = "", id = p.id;
  if (p.perm.detail) s += "<a onclick=\"Detail('" + id + "'," + r + ")\">" + he(T("JS_detail")) + "</a> ";
  if (p.perm.edit && !p.cfg.isView) s += "<a onclick=\"Edit('" + id + "'," + r + ")\">" + he(T("JS_edit")) + "</a> ";
  if (p.perm.del && !p.cfg.isView && !p.cfg.pk) s += "<a onclick=\"DeleteRow('" + id + "'," + r + ")\">" + he(T("JS_delete")) + "</a> ";
  htCustomActions.each(function (k, a) {
    if (a.table == p.name && m[a.column]) s += "<a class=\"action\" onclick=\"RunAction('" + ja(k) + "','" + ja(V(m, a.column, r)) + "')\">" + he(k) + "</a> ";
  });
  return s;
}

function Pager(p) {
  var pages = Math.max(1, Math.ceil(p.total / p.size)), id = p.id, s = "<div class=\"pager\">";
  function b(n, t, on) { return on ? "<a onclick=\"GoPage('" + id + "'," + n + ")\">" + t + "</a> " : "<span class=\"off\">" + t + "</span> "; }
  s += b(1, "&#171;", p.page > 1) + b(p.page - 1, "&#8249;", p.page > 1);
  s += he(T("JS_page")) + " <input type=\"number\" min=\"1\" max=\"" + pages + "\" value=\"" + p.page + "\" onchange=\"GoPage('" + id + "',this.value)\"/> " + he(T("JS_of")) + " " + pages + " ";
  s += b(p.page + 1, "&#8250;", p.page < pages) + b(pages, "&#187;", p.page < pages);
  s += " " + he(T("JS_rowsperpage")) + " <select onchange=\"SetPageSize('" + id + "',this.value)\">";
  [5, 10, 25, 50, 100].concat([p.size]).filter(function (v, i, a) { return a.indexOf(v) == i; }).sort(function (x, y) { return x - y; })
    .forEach(function (v) { s += "<option" + (v == p.size ? " selected=\"selected\"" : "") + ">" + v + "</option>"; });
  return s + "</select> <span class=\"total\">" + p.total + " " + he(T("JS_rows")) + "</span></div>";
}

function GoPage(id, n) {
  var p = Panels.get(id), pages = Math.max(1, Math.ceil(p.total / p.size));
  p.page = Math.min(pages, Math.max(1, parseInt(n, 10) || 1));
  LoadGrid(id);
}
function SetPageSize(id, n) { var p = Panels.get(id); p.size = Number(n); p.page = 1; LoadGrid(id); }

function SortBy(id, i) {
  var p = Panels.get(id), e = Cols(p.cfg)[i].expr;
  p.sort = p.sort == e + " ASC" ? e + " DESC" : e + " ASC";
  LoadGrid(id);
}

function CheckAll(id, on) {
  var l = Body(Panels.get(id)).querySelectorAll(".rowchk");
  for (var i = 0; i < l.length; i++) l[i].checked = on;
}

/* ---- search ---- */

function DrawSearch(p) {
  var s = "<table class=\"form\">", obj = p.id + "s", n = 0;
  Cols(p.cfg).forEach(function (c) {
    if (!c.sm || c.sm == "nn(val)" || (!c.show && !c.alias && c.linked)) return;
    var ind = c.i, val = "", objecttype = c.type, h;
    try { h = eval(c.sm); } catch (e) { return; }
    s += "<tr><th>" + c.as + "</th><td>" + h + "</td></tr>";
    n++;
  });
  s += "<tr><th></th><td><input type=\"button\" value=\"" + he(T("JS_search")) + "\" onclick=\"DoSearch('" + p.id + "')\"/>"
    + "<input type=\"button\" value=\"" + he(T("JS_clear")) + "\" onclick=\"ClearSearch('" + p.id + "')\"/></td></tr></table>";
  GEID(p.id + "_search").innerHTML = n ? s : "";
}

function ToggleSearch(id) {
  var e = GEID(id + "_search");
  e.style.display = e.style.display == "block" ? "none" : "block";
}

/* The filter of the search form: SQL over MT.[column] (or the alias of a linked table), dates as SQLCMSDATE(type,value). */
function SearchFilter(p) {
  var f = [];
  Cols(p.cfg).forEach(function (c) {
    var e = GEID(p.id + "s_" + c.i), fn = e ? window[e.getAttribute("data-f")] : null;
    if (typeof fn != "function") return;
    var w = fn(p.id + "s_" + c.i, c.expr, c.type);
    if (w) f.push(w);
  });
  return f.join(" AND ");
}

function DoSearch(id) {
  var p = Panels.get(id);
  p.filter = SearchFilter(p);
  p.page = 1;
  LoadGrid(id);
}
function ClearSearch(id) { var p = Panels.get(id); DrawSearch(p); p.filter = ""; p.page = 1; LoadGrid(id); }

/* ---- one row ---- */

function Literal(v, type) {
  if (v === "" || v == null) return null;
  if (type == "bit") return (String(v).toLowerCase() == "true" || v == "1") ? "1" : "0";
  if (NUMBERTYPES.test(type)) return String(Number(v));
  if (/date|time/.test(type)) return "SQLCMSDATE(" + type + "," + v + ")";
  return "N'" + String(v).replace(/'/g, "''") + "'";
}

/* A condition that finds a row by all its comparable values (tables without a key, views). */
function RowWhere(p, r, m) {
  var f = [];
  Cols(p.cfg).forEach(function (c) {
    if (c.alias || NOCOMPARE.test(c.type) || !m[c.name]) return;
    var l = Literal(V(m, c.name, r), c.type);
    if (l == null) f.push(/char|sysname/.test(c.type) ? "(" + c.expr + " IS NULL OR " + c.expr + " = N'')" : c.expr + " IS NULL");
    else f.push(c.expr + " = " + l);
  });
  return f.join(" AND ");
}

/* The WHERE argument of GetDetail, GetDetailForEdit and UpdateRecord: the key value for a keyed table, else a condition. */
function RowKey(p, r, m) {
  return (p.cfg.pk && p.cfg.oc && !p.cfg.isView) ? V(m, p.cfg.pk, r) : RowWhere(p, r, m);
}

function Detail(id, r) {
  var p = Panels.get(id), m = DataMap(p.data), ctx = { p: p };
  if (p.cfg.isView) CallServer(SVC + "GetDetailView", { ViewName: p.name, WHERE: RowWhere(p, r, m) }, ctx);
  else CallServer(SVC + "GetDetail", { TableName: p.name, WHERE: RowKey(p, r, m) }, ctx);
}

function RenderDetail(Response, d, ctx) {
  var p = ctx.p, cfg = p.cfg, m = DataMap(Response);
  if (!Panels.get(p.id)) return;
  if (m._rows == 0) { ShowMessage(T("JS_rownotfound"), true); return; }
  var pk = cfg.pk && !cfg.isView ? V(m, cfg.pk, 0) : "";
  p.mode = "detail";
  p.row = Response;
  var s = "<div class=\"formbar\"><input type=\"button\" value=\"" + he(T("JS_back")) + "\" onclick=\"DrawGrid(Panels.get('" + p.id + "'))\"/>";
  if (p.perm.edit && !cfg.isView) s += "<input type=\"button\" value=\"" + he(T("JS_edit")) + "\" onclick=\"EditShown('" + p.id + "')\"/>";
  s += "</div><table class=\"form detail\">";
  Cols(cfg).forEach(function (c) {
    if (c.detail) s += "<tr><th>" + c.as + "</th><td>" + Show(c, V(m, c.name, 0), p.name, pk) + "</td></tr>";
  });
  s += "</table>";
  var ch = cfg.Display.children || [], links = "";
  for (var i = 0; pk !== "" && i + 1 < ch.length; i += 2) {
    var t = htTables.get(ch[i]);
    if (t && Perm(ch[i]).view)
      links += "<a onclick=\"OpenObject('" + ja(ch[i]) + "',{filter:'" + ja("MT.[" + ch[i + 1] + "] = N'" + String(pk).replace(/'/g, "''") + "'") + "'})\">" + t.displayName + "</a> ";
  }
  if (links) s += "<div class=\"children\">" + he(T("JS_related")) + ": " + links + "</div>";
  Body(p).innerHTML = s;
}

function Edit(id, r) {
  var p = Panels.get(id), m = DataMap(p.data);
  CallServer(SVC + "GetDetailForEdit", { TableName: p.name, WHERE: RowKey(p, r, m) }, { p: p });
}
function EditShown(id) {
  var p = Panels.get(id);
  CallServer(SVC + "GetDetailForEdit", { TableName: p.name, WHERE: RowKey(p, 0, DataMap(p.row)) }, { p: p });
}

function RenderEdit(Response, d, ctx) {
  var p = ctx.p, m = DataMap(Response);
  if (!Panels.get(p.id)) return;
  if (m._rows == 0) { ShowMessage(T("JS_rownotfound"), true); return; }
  ShowForm(p.id, Response);
}

/* The edit form (row given) or the insert form (row null), from the columns' edit methods; linked columns pick from a lookup list. */
function ShowForm(id, row) {
  var p = Panels.get(id), cfg = p.cfg, m = DataMap(row), ins = row == null, obj = p.id + "f", cols = Cols(cfg);
  var pk = cfg.pk ? V(m, cfg.pk, 0) : "";
  p.mode = ins ? "insert" : "edit";
  p.row = row;
  var s = "<div class=\"formtitle\">" + he(T(ins ? "JS_newrecord" : "JS_editrecord")) + "</div><table class=\"form\">";
  cols.forEach(function (c) {
    if (c.alias) return;
    var val = ins ? "" : V(m, c.name, 0), ind = c.i, objecttype = c.type, h = null;
    var req = c.validate && !c.nullable ? " <span class=\"req\">*</span>" : "";
    if (c.linked) {
      var a = cols[c.i + 1];
      h = Lookup(obj + "_" + c.i, val, ins ? "" : V(m, a.name, 0), c.link, c.nullable);
      s += "<tr><th>" + a.as + req + "</th><td>" + h + "</td></tr>";
      return;
    }
    if ((ins ? c.ins : c.upd) && c.em) {
      try { h = eval(c.em); } catch (e) { h = he(e.message); }
    } else if (!ins && c.detail) h = "<span class=\"ro\">" + Show(c, val, p.name, pk) + "</span>";
    if (h != null) s += "<tr><th>" + c.as + ((ins ? c.ins : c.upd) ? req : "") + "</th><td>" + h + "</td></tr>";
  });
  s += "<tr><th></th><td><input type=\"button\" class=\"save\" value=\"" + he(T("JS_save")) + "\" onclick=\"SaveForm('" + p.id + "')\"/>"
    + "<input type=\"button\" value=\"" + he(T("JS_cancel")) + "\" onclick=\"DrawGrid(Panels.get('" + p.id + "'))\"/></td></tr></table>";
  Body(p).innerHTML = s;
}

/* The value of an edit control: its data-g getter if it names one, else its value. */
function FieldValue(id) {
  var e = GEID(id);
  if (!e) return undefined;
  var g = e.getAttribute("data-g");
  if (g && typeof window[g] == "function") return window[g](id);
  return e.value;
}

function SaveForm(id) {
  var p = Panels.get(id), ins = p.mode == "insert", obj = p.id + "f", names = [], values = [], bad = null;
  Cols(p.cfg).forEach(function (c) {
    if (c.alias || !(c.linked || (ins ? c.ins : c.upd))) return;
    var v = FieldValue(obj + "_" + c.i);
    if (v === undefined) return;
    if (v === "" && c.validate && !c.nullable && !BINARYTYPES.test(c.type) && !bad) bad = c;
    names.push(c.name);
    values.push(v);
  });
  if (bad) { ShowMessage(T("JS_required") + ": " + (bad.linked ? Cols(p.cfg)[bad.i + 1].as : bad.as), true); return; }
  if (ins) CallServer(SVC + "InsertRecord", { TableName: p.name, Columns: names, Values: values }, p);
  else CallServer(SVC + "UpdateRecord", { TableName: p.name, WHERE: RowKey(p, 0, DataMap(p.row)), Columns: names, Values: values }, p);
}

function RefreshTable(Response) {
  Panels.each(function (k, p) { if (p.name == Response && p.kind != "proc") LoadGrid(k); });
  ShowMessage(T("JS_done"), false);
}
function RecordAdded(Response) {
  Panels.each(function (k, p) { if (p.name == Response && p.kind != "proc") LoadGrid(k); });
  ShowMessage(T("JS_recordadded"), false);
}

/* ---- delete ---- */

function DeleteChecked(id) {
  var p = Panels.get(id), m = DataMap(p.data), pks = [], l = Body(p).querySelectorAll(".rowchk");
  for (var i = 0; i < l.length; i++) if (l[i].checked) pks.push(V(m, p.cfg.pk, Number(l[i].value)));
  if (!pks.length) { ShowMessage(T("JS_nothingchecked"), true); return; }
  if (confirm(T("JS_confirmdelete") + " (" + pks.length + ")"))
    CallServer(SVC + "DeleteRows", { TableName: p.name, PKValues: pks }, p);
}
function DeleteRow(id, r) {
  var p = Panels.get(id);
  if (confirm(T("JS_confirmdelete")))
    CallServer(SVC + "DeleteRowsNoKey", { TableName: p.name, WHERE: RowWhere(p, r, DataMap(p.data)) }, p);
}
function DeleteAllMatching(id) {
  var p = Panels.get(id);
  if (confirm(T("JS_confirmdeleteall") + " (" + p.total + ")"))
    CallServer(SVC + "DeleteAllRowsNoKey", { TableName: p.name, WHERE: p.filter }, p);
}

/* ---- lookup lists ---- */

function Lookup(id, key, text, link, nullable) {
  return "<input type=\"hidden\" id=\"" + id + "\" value=\"" + he(key) + "\"/><span class=\"lookuptext\" id=\"" + id + "_t\">" + he(text || key) + "</span> "
    + "<input type=\"button\" value=\"...\" onclick=\"OpenLookup('" + id + "','" + ja(link.table) + "','" + ja(link.col) + "','" + ja(link.disp) + "')\"/>"
    + (nullable ? "<input type=\"button\" value=\"" + he(T("JS_clear")) + "\" onclick=\"GEID('" + id + "').value='';GEID('" + id + "_t').innerHTML=''\"/>" : "");
}

function OpenLookup(id, table, keyField, dispField) {
  var L = { id: id, table: table, key: keyField, disp: dispField, page: 1, where: "" };
  Dialog("<div class=\"formtitle\">" + he(T("JS_pick")) + "</div><input type=\"text\" id=\"lookupq\" onkeyup=\"if(event.keyCode==13)LookupSearch()\"/>"
    + "<input type=\"button\" value=\"" + he(T("JS_search")) + "\" onclick=\"LookupSearch()\"/><div id=\"lookuplist\"></div>"
    + "<input type=\"button\" value=\"" + he(T("JS_close")) + "\" onclick=\"Dialog()\"/>");
  OpenLookup.current = L;
  LookupLoad();
}
function LookupSearch() {
  var L = OpenLookup.current, q = GEID("lookupq").value.trim();
  L.where = q ? "MT.[" + L.disp + "] LIKE N'%" + q.replace(/'/g, "''") + "%'" : "";
  L.page = 1;
  LookupLoad();
}
function LookupLoad() {
  var L = OpenLookup.current;
  CallServer(SVC + "GetLookupList", { TableName: L.table, KeyField: L.key, DisplayField: L.disp, PageNumber: L.page, PageSize: 10, WHERE: L.where }, L);
}
function LookupPage(n) { OpenLookup.current.page += n; LookupLoad(); }

function RenderLookupList(Response, d, L) {
  var s = "<table class=\"grid\">", rows = Response.length ? Response[0].length - 1 : 0;
  L.rows = Response;
  for (var r = 1; r <= rows; r++)
    s += "<tr class=\"" + (r % 2 ? "row1" : "row2") + "\"><td><a onclick=\"LookupPick(" + r + ")\">" + he(Response[2][r]) + "</a></td><td class=\"key\">" + he(Response[1][r]) + "</td></tr>";
  if (!rows) s += "<tr><td>" + he(T("JS_norows")) + "</td></tr>";
  s += "</table><div class=\"pager\">" + (L.page > 1 ? "<a onclick=\"LookupPage(-1)\">&#8249;</a> " : "") + L.page + " / " + Math.max(1, Math.ceil(d.TotalRows / 10))
    + (L.page * 10 < d.TotalRows ? " <a onclick=\"LookupPage(1)\">&#8250;</a>" : "") + "</div>";
  GEID("lookuplist").innerHTML = s;
}
function LookupPick(r) {
  var L = OpenLookup.current;
  GEID(L.id).value = L.rows[1][r];
  GEID(L.id + "_t").innerHTML = he(L.rows[2][r]);
  Dialog();
}

function Dialog(html) {
  var b = GEID("dialogback");
  if (html == null) { b.style.display = "none"; return; }
  GEID("dialog").innerHTML = html;
  b.style.display = "block";
}

/* ---- procedures ---- */

function OpenProc(name, preset) {
  var cfg = htProcs.get(name);
  if (!cfg) return;
  var p = NewPanel("proc", name, cfg.displayName);
  p.cfg = cfg;
  p.preset = preset || {};
  ProcDisplay(name, "", p);
  return p;
}

/* The form of the shown parameters (also the "back" button of ExecuteProcedure's answer). */
function ProcDisplay(name, x, p) {
  if (!p) Panels.each(function (k, q) { if (q.kind == "proc" && q.name == name) p = q; });
  if (!p) { OpenProc(name); return; }
  var P = p.cfg.Parameters, obj = p.id + "f", s = "<table class=\"form\">";
  for (var i = 0; P && i < P.names.length; i++) {
    if (P.show[i] != "1") continue;
    var ind = i, val = p.preset[P.names[i]] || "", objecttype = P.types[i], meth = P.methods[i], h;
    var req = P.validate[i] == "1" ? " <span class=\"req\">*</span>" : "";
    if (meth.indexOf("Linked Table,") == 0) {
      var l = meth.split(",");
      h = Lookup(obj + "_" + i, val, val, { table: l[1], col: l[2], disp: l[3] }, l[4] != "1");
    } else {
      try { h = eval(meth || "TextBox(obj,ind,val,'',objecttype)"); } catch (e) { h = he(e.message); }
    }
    s += "<tr><th>" + P.displayAs[i] + req + "</th><td>" + h + "</td></tr>";
  }
  s += "<tr><th></th><td><input type=\"button\" class=\"save\" value=\"" + he(T("JS_execute")) + "\" onclick=\"RunProc('" + p.id + "')\"/></td></tr></table>";
  Body(p).innerHTML = s;
}

function RunProc(id) {
  var p = Panels.get(id), P = p.cfg.Parameters, obj = p.id + "f", names = [], values = [];
  for (var i = 0; P && i < P.names.length; i++) {
    if (P.show[i] != "1") continue;
    var v = FieldValue(obj + "_" + i);
    if (v === undefined) continue;
    if (v === "" && P.validate[i] == "1") { ShowMessage(T("JS_required") + ": " + P.displayAs[i], true); return; }
    names.push(P.names[i]);
    values.push(v);
  }
  CallServer(SVC + "ExecuteProcedure", { ProcName: p.name, Parameters: names, Values: values }, p);
}

function ProcExecuted(Response, d, p) {
  Panels.each(function (k, q) { if (q.kind == "proc" && q.name == Response[0] && (!p || q === p)) Body(q).innerHTML = "<div class=\"procresult\">" + Response[1] + "</div>"; });
}

/* ---- custom pages ---- */

function OpenPage(name) {
  var pg = htPages.get(name);
  if (!pg) return;
  var p = NewPanel("page", name, he(name));
  Body(p).innerHTML = "<iframe class=\"page\" src=\"" + he(encodeURI(pg.path)) + "\"></iframe>";
}

/* ---- export ---- */

/* The export's filter, with the SQLCMSDATE(type,value) dates written as CMSServer's ParseDates writes them. */
function ExportFilter(f) {
  var mon = ["Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"];
  return f.replace(/SQLCMSDATE\(([a-z0-9]+),([^)]*)\)/g, function (all, type, v) {
    if (type == "time") return "CONVERT(time,'" + v + "',100)";
    var s = v.split("|"), d = new Date(Number(s[0]));
    var t = mon[d.getMonth()] + " " + P2(d.getDate()) + " " + d.getFullYear() + " " + P2(d.getHours()) + ":" + P2(d.getMinutes()) + ":" + P2(d.getSeconds()) + "." + ("00" + d.getMilliseconds()).slice(-3);
    if (type != "datetimeoffset") return "CONVERT(" + type + ",'" + t + "',100)";
    var o = Number(s[1] || 0);
    return "CAST('" + d.getFullYear() + "-" + P2(d.getMonth() + 1) + "-" + P2(d.getDate()) + " " + t.substring(12) + "000 " + (o < 0 ? "-" : "+") + P2(Math.abs(o)) + ":00' AS datetimeoffset(7))";
  });
}

function ExportData(id, fmt) {
  var p = Panels.get(id);
  document.location.href = "BinaryServer.aspx?ServeType=" + fmt + "&ObjectName=" + encodeURIComponent(p.name) + "&Sort=" + encodeURIComponent(p.sort)
    + "&Filter=" + encodeURIComponent(ExportFilter(p.filter)) + "&PageNumber=1&PageSize=" + Math.max(1, p.total) + "&IsView=" + (p.cfg.isView ? 1 : 0);
}

/* ---- uploads ---- */

/* Sends the picked file to upload.aspx (Path "database": kept for a binary column; else a folder of the site)
   and puts the key that UpdateRecord and InsertRecord read into the hidden field. */
function UploadFile(input, id, path) {
  var f = input.files[0], st = GEID(id + "_st");
  if (!f) return;
  var fd = new FormData(), x = new XMLHttpRequest();
  fd.append("file", f, f.name);
  x.open("POST", "upload.aspx?Path=" + encodeURIComponent(path), true);
  st.innerHTML = he(T("JS_uploading"));
  x.onreadystatechange = function () {
    if (x.readyState != 4) return;
    var ok = x.status == 200 && x.responseText.indexOf("Uploaded") != -1;
    if (ok) GEID(id).value = (path == "database" ? "database" : "") + f.name;
    st.innerHTML = he(T(ok ? "JS_uploaded" : "JS_servererror"));
  };
  x.send(fd);
}

/* ---- panel sets ---- */

function SavePanelSetPrompt() {
  var name = prompt(T("JS_panelsetname"), "");
  if (!name) return;
  name = name.replace(/["'<>&\\]/g, "").trim();
  var a = { PanelSetName: name, TableName: [], Filter: [], Sort: [], PageNumber: [], PageSize: [], w: [], h: [], x: [], y: [], p: [] };
  Panels.each(function (k, p) {
    if (p.kind != "table" && p.kind != "view") return;
    var e = GEID(k);
    a.TableName.push(p.name); a.Filter.push(encodeURIComponent(p.filter)); a.Sort.push(encodeURIComponent(p.sort));
    a.PageNumber.push(String(p.page)); a.PageSize.push(String(p.size));
    a.w.push(String(e.offsetWidth)); a.h.push(e.style.height ? String(e.offsetHeight) : "0");
    a.x.push(String(e.offsetLeft)); a.y.push(String(e.offsetTop)); a.p.push(p.kind == "view" ? "v" : "t");
  });
  if (!a.TableName.length) { ShowMessage(T("JS_nopanels"), true); return; }
  CallServer(SVC + "SavePanelSet", a, null, function () {
    htPanelSets.put(name, new PanelSet(name, a.TableName, a.Filter, a.Sort, a.PageNumber, a.PageSize, a.w, a.h, a.x, a.y, a.p));
    DrawMenu();
    ShowMessage(T("JS_saved"), false);
  });
}

function OpenPanelSet(name) {
  var s = htPanelSets.get(name);
  Panels.keys.slice().forEach(ClosePanel);
  for (var i = 0; i < s.tables.length; i++)
    OpenObject(s.tables[i], { filter: decodeURIComponent(s.filters[i]), sort: decodeURIComponent(s.sorts[i]), page: Number(s.pages[i]) || 1,
      size: Number(s.sizes[i]) || 0, w: Number(s.w[i]) || 0, h: Number(s.h[i]) || 0, x: Number(s.x[i]), y: Number(s.y[i]) });
}

function DeletePanelSet(name) {
  if (!confirm(T("JS_confirmdelete") + " " + name)) return;
  CallServer(SVC + "DeletePanelSetItem", { ItemName: name }, null, function () { htPanelSets.remove(name); DrawMenu(); });
}

/* ---- custom actions ---- */

function RunAction(name, value) {
  var a = htCustomActions.get(name), o = {};
  if (a.type == "1") { o[a.param] = value; OpenProc(a.target, o); }
  else window.open(a.target + (a.target.indexOf("?") == -1 ? "?" : "&") + encodeURIComponent(a.param) + "=" + encodeURIComponent(value));
}

function NewActionForm() {
  var t = "", pr = "";
  htTables.each(function (k, c) { if (!c.isView && Perm(k).view) t += "<option value=\"" + he(k) + "\">" + c.displayName + "</option>"; });
  htProcs.each(function (k, c) { pr += "<option value=\"" + he(k) + "\">" + c.displayName + "</option>"; });
  Dialog("<div class=\"formtitle\">" + he(T("JS_newaction")) + "</div><table class=\"form\">"
    + "<tr><th>" + he(T("JS_name")) + "</th><td><input type=\"text\" id=\"caname\"/></td></tr>"
    + "<tr><th>" + he(T("JS_table")) + "</th><td><select id=\"catable\" onchange=\"ActionLists()\">" + t + "</select></td></tr>"
    + "<tr><th>" + he(T("JS_column")) + "</th><td><select id=\"cacolumn\"></select></td></tr>"
    + "<tr><th>" + he(T("JS_procedure")) + "</th><td><select id=\"caproc\" onchange=\"ActionLists()\">" + pr + "</select></td></tr>"
    + "<tr><th>" + he(T("JS_parameter")) + "</th><td><select id=\"caparam\"></select></td></tr>"
    + "<tr><th></th><td><input type=\"button\" value=\"" + he(T("JS_save")) + "\" onclick=\"SaveAction()\"/><input type=\"button\" value=\"" + he(T("JS_cancel")) + "\" onclick=\"Dialog()\"/></td></tr></table>");
  ActionLists();
}

function ActionLists() {
  var t = htTables.get(GEID("catable").value), pr = htProcs.get(GEID("caproc").value), s = "";
  if (t) Cols(t).forEach(function (c) { if (!c.alias && !BINARYTYPES.test(c.type)) s += "<option>" + he(c.name) + "</option>"; });
  GEID("cacolumn").innerHTML = s;
  s = "";
  for (var i = 0; pr && pr.Parameters && i < pr.Parameters.names.length; i++)
    if (pr.Parameters.show[i] == "1") s += "<option>" + he(pr.Parameters.names[i]) + "</option>";
  GEID("caparam").innerHTML = s;
}

function SaveAction() {
  var a = { ActionName: GEID("caname").value.replace(/["'<>&\\]/g, "").trim(), TargetName: GEID("caproc").value, Param: GEID("caparam").value,
    ActionType: "1", TableName: GEID("catable").value, Column: GEID("cacolumn").value };
  if (!a.ActionName || !a.TargetName || !a.TableName || !a.Column || !a.Param) { ShowMessage(T("JS_required"), true); return; }
  CallServer(SVC + "SaveCustomAction", a, null, function () {
    htCustomActions.put(a.ActionName, new CustomAction(a.TargetName, a.Param, a.ActionType, a.TableName, a.Column));
    Dialog();
    DrawMenu();
    Panels.each(function (k, p) { if (p.name == a.TableName && p.mode == "grid") DrawGrid(p); });
  });
}

function DeleteAction(name) {
  if (!confirm(T("JS_confirmdelete") + " " + name)) return;
  CallServer(SVC + "DeleteCustomAction", { ItemName: name }, null, function () { htCustomActions.remove(name); DrawMenu(); });
}

/* ---- dates ---- */

function P2(n) { return (n < 10 ? "0" : "") + n; }

/* A date from the server (unix milliseconds, "ms|offset" for datetimeoffset) in the DATEFORMATSTRING of the settings. */
function FormatDate(val, type) {
  if (type == "time") return String(val);
  var s = String(val).split("|"), d = new Date(Number(s[0]));
  if (isNaN(d.getTime())) return String(val);
  var f = DATEFORMATSTRING, cc = CULTURECODE || "en-US";
  if (type == "date") f = f.replace(/[\sT,]*[Hh].*$/, "");
  function mn(o) { try { return d.toLocaleString(cc, { month: o }); } catch (e) { return d.toLocaleString("en-US", { month: o }); } }
  var r = f.replace(/yyyy|yy|MMMM|MMM|MM|M|dd|d|HH|H|hh|h|mm|ss|tt/g, function (k) {
    switch (k) {
      case "yyyy": return d.getFullYear();
      case "yy": return P2(d.getFullYear() % 100);
      case "MMMM": return mn("long");
      case "MMM": return mn("short");
      case "MM": return P2(d.getMonth() + 1);
      case "M": return d.getMonth() + 1;
      case "dd": return P2(d.getDate());
      case "d": return d.getDate();
      case "HH": return P2(d.getHours());
      case "H": return d.getHours();
      case "hh": return P2(d.getHours() % 12 || 12);
      case "h": return d.getHours() % 12 || 12;
      case "mm": return P2(d.getMinutes());
      case "ss": return P2(d.getSeconds());
      case "tt": return d.getHours() < 12 ? "AM" : "PM";
    }
  });
  return r + (s.length > 1 ? " (UTC" + (Number(s[1]) < 0 ? "" : "+") + s[1] + ")" : "");
}

/* Server date to the value of a date or datetime-local input (local time). */
function ToInputDate(val, type) {
  if (val == null || val === "") return "";
  var d = new Date(Number(String(val).split("|")[0]));
  if (isNaN(d.getTime())) return "";
  var s = d.getFullYear() + "-" + P2(d.getMonth() + 1) + "-" + P2(d.getDate());
  return type == "date" ? s : s + "T" + P2(d.getHours()) + ":" + P2(d.getMinutes()) + ":" + P2(d.getSeconds());
}

function InputDateToMs(v) { return new Date(v.length == 10 ? v + "T00:00:00" : v).getTime(); }
