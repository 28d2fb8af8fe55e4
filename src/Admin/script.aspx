<%@ Page Language="C#" Inherits="admin_script" ContentType="text/javascript" EnableViewState="false" %>
/* The administration screens: calls to AdminServer.asmx and the handlers that its HTML names.
   The page parser passes the text of a script element through as it is, hence the element in comments. */
/*<script type="text/javascript">*/
var ADM = { type: '', name: '', stype: '', sname: '', target: '', drag: null, moved: {}, role: '', user: '', lang: '', roles: [] };

/* Helpers */
function T(k) { return (typeof Translations != 'undefined' && Translations['JS_' + k]) || k; }
function val(id) { var e = GEID(id); return e ? e.value : ''; }
function chk(id) { var e = GEID(id); return e ? e.checked : false; }
function setHTML(id, h) { var e = GEID(id); if (e) { e.innerHTML = h; } return e; }
function q(s) { return "'" + String(s).replace(/\\/g, '\\\\').replace(/'/g, "\\'") + "'"; }

function Msg(s, isError) {
  var m = GEID('AdminMessage');
  if (!m) { alert(s); return; }
  m.className = isError ? 'error' : '';
  m.innerHTML = s;
  m.style.display = 'block';
  clearTimeout(ADM.msgTimer);
  ADM.msgTimer = setTimeout(function () { m.style.display = 'none'; }, isError ? 15000 : 5000);
}

function Dlg(title, html) {
  setHTML('AdminDialogTitle', title);
  setHTML('AdminDialogBody', html);
  GEID('AdminDialog').style.display = 'block';
}
function DlgHide() { GEID('AdminDialog').style.display = 'none'; }

/* Calls a web method with its named arguments. A ResponseObject goes to the function its Handler names
   (or to cb); anything else goes to cb. */
function WS(method, args, cb) {
  var x = new XMLHttpRequest();
  x.open('POST', 'AdminServer.asmx/' + method, true);
  x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
  x.onreadystatechange = function () {
    if (x.readyState != 4) { return; }
    var r = null;
    try { r = JSON.parse(x.responseText); } catch (e) { }
    if (x.status != 200 || !r) { Msg((r && r.Message) || (x.status + ' ' + x.statusText), true); return; }
    r = r.d;
    if (r && typeof r == 'object' && 'Handler' in r && 'IsError' in r) {
      if (r.IsError) { Msg(he(r.Response), true); return; }
      if (r.Type == 11) { alert(r.Response[1]); document.location.href = r.Response[0]; return; }
      if (cb) { cb(r.Response, r); return; }
      if (r.Handler && typeof window[r.Handler] == 'function') { window[r.Handler](r.Response, r); return; }
      if (r.Type == 2) { Msg(r.Response); }
      return;
    }
    if (cb) { cb(r); }
  };
  x.send(JSON.stringify(args || {}));
}

function ShowTab(i) {
  var pages = document.querySelectorAll('.TabPage'), tabs = document.querySelectorAll('.Tabs a');
  i = parseInt(i, 10) || 0;
  if (i >= pages.length) { i = 0; }
  for (var n = 0; n < pages.length; n++) {
    pages[n].style.display = n == i ? '' : 'none';
    if (tabs[n]) { tabs[n].className = n == i ? 'sel' : ''; }
  }
}

/* Marks the clicked row of a list as the chosen one. */
function Pick(list, cell) {
  var c = document.querySelectorAll('#' + list + ' .sel');
  for (var i = 0; i < c.length; i++) { c[i].className = ''; }
  if (cell) { cell.className = 'sel'; }
}

/* 1. Settings (admin.aspx) */
function SaveSettings() {
  var args = {}, f = document.querySelectorAll('#frmSettings [name]');
  for (var i = 0; i < f.length; i++) { args[f[i].name] = f[i].type == 'checkbox' ? f[i].checked : f[i].value; }
  WS('SaveSettings', args, function (s) { Msg(s); });
}

function Reinstall() {
  if (!confirm(T('confirmreinstall'))) { return; }
  WS('Reinstall', {}, function (s) {
    if (s == 'OK') { document.location.href = '../install.aspx'; } else { Msg(s, true); }
  });
}

/* 2. Objects (database.aspx) */
function InitDatabase(showType, initialObject) {
  ShowTab(0);
  GetObjects();
  GetScripts();
  if (initialObject != '') { ManageObject(showType.toLowerCase(), initialObject); }
}

function GetObjects() {
  WS('GetObjects', { ObjectType: val('ddlObjectType') }, function (h) { setHTML('ObjectList', h); });
}

function ObjectArgs() {
  var n = { table: 'TableName', view: 'ViewName', procedure: 'ProcName' }[ADM.type], a = {}, c = GEID('txtColor');
  a[n] = ADM.name;
  a.TableColor = c.changed ? c.value : c.getAttribute('value');
  a.DisplayName = val('txtDisplayName');
  a.InMenu = chk('chkInMenu');
  return a;
}

function ManageObject(type, name) {
  WS('GetConfig', { ObjectType: type, ObjectName: name }, function (r) {
    if (r.length < 4) { Msg(r[0], true); return; }
    ADM.type = r[0];
    ADM.name = name;
    ADM.moved = {};
    var h = r[1] + '<div class="Section">' + r[2] + '</div><div class="Section">' + r[3] + '</div>';
    if (r[4]) { h += '<div class="Section">' + r[4] + '</div>'; }
    setHTML('ObjectConfig', h);
    var c = GEID('txtColor');
    if (c) { c.oninput = function () { c.changed = true; }; }
    Draggable('tblColumns');
    Draggable('tblParameters');
    var cells = document.querySelectorAll('#ObjectList td');
    for (var i = 0; i < cells.length; i++) { if ((cells[i].getAttribute('onclick') || '').indexOf(q(name)) != -1) { Pick('ObjectList', cells[i]); } }
  });
}

function SaveTableSettings() {
  var a = ObjectArgs();
  a.PageSize = val('txtPageSize');
  a.PrimaryKey = val('txtPrimaryKey');
  WS('SaveTableSettings', a, function (s) { Msg(s); });
}

function SaveViewSettings() {
  var a = ObjectArgs();
  a.PageSize = val('txtPageSize');
  WS('SaveViewSettings', a, function (s) { Msg(s); });
}

function SaveProcSettings() {
  WS('SaveProcSettings', ObjectArgs(), function (s) { Msg(s); });
}

/* Lets the rows of a column or parameter table be dragged into a new order. */
function Draggable(id) {
  var t = GEID(id);
  if (!t) { return; }
  for (var i = 1; i < t.rows.length; i++) {
    var r = t.rows[i];
    r.draggable = true;
    r.ondragstart = function (e) { ADM.drag = this; e.dataTransfer.effectAllowed = 'move'; e.dataTransfer.setData('text', this.id); };
    r.ondragover = function (e) { e.preventDefault(); };
    r.ondrop = function (e) {
      e.preventDefault();
      var d = ADM.drag;
      if (!d || d == this || d.parentNode != this.parentNode) { return; }
      var rows = Array.prototype.slice.call(this.parentNode.children);
      this.parentNode.insertBefore(d, rows.indexOf(d) < rows.indexOf(this) ? this.nextSibling : this);
      ADM.moved[id] = true;
    };
  }
}

/* The indexes of the rows of a column or parameter table, in their order on the screen. */
function Rows(id) {
  var t = GEID(id), ind = [];
  for (var i = 1; i < t.rows.length; i++) { ind.push(t.rows[i].id.split('_')[1]); }
  return ind;
}

function Collect(ind, prefix, checkbox) {
  var a = [];
  for (var i = 0; i < ind.length; i++) { a.push(checkbox ? chk(prefix + ind[i]) : val(prefix + ind[i])); }
  return a;
}

/* Hands on the new order of the rows as indexes into the object's columns or parameters in the order
   the configuration keeps them (GetColumns and GetChildObjects list them so), or one empty entry when
   the rows were not moved. */
function NewOrder(id, names, send) {
  if (!ADM.moved[id]) { send(['']); return; }
  var done = function (list) { send(names.map(function (n) { return String(list.indexOf(n)); })); };
  if (ADM.type == 'procedure') {
    WS('GetChildObjects', { ObjectName: 'proc|' + ADM.name }, function (l) { done(l.map(function (s) { return s.split('|')[0]; })); });
  } else {
    WS('GetColumns', { ObjectName: ADM.name }, done);
  }
}

function ColumnsSaved(id) {
  return function (s) { Msg(s); ADM.moved[id] = false; ManageObject(ADM.type, ADM.name); };
}

function SaveColumnSettings() {
  var r = Rows('tblColumns'), names = Collect(r, 'txtColumnName_');
  NewOrder('tblColumns', names, function (order) {
    WS('ColumnsUpdate', {
      TableName: ADM.name, ColumnNames: names, DisplayAs: Collect(r, 'txtDisplayAs_'),
      IncludeDisplay: Collect(r, 'chkIncludeDisplay_', 1), IncludeDetail: Collect(r, 'chkIncludeDetail_', 1),
      Validate: Collect(r, 'chkValidate_', 1), DisplayMethod: Collect(r, 'txtDisplayMethod_'),
      EditMethod: Collect(r, 'txtEditMethod_'), SearchMethod: Collect(r, 'txtSearchMethod_'), NewOrder: order
    }, ColumnsSaved('tblColumns'));
  });
}

function SaveViewColumnSettings() {
  var r = Rows('tblColumns'), names = Collect(r, 'txtColumnName_');
  NewOrder('tblColumns', names, function (order) {
    WS('ColumnsUpdateView', {
      ViewName: ADM.name, ColumnNames: names, DisplayAs: Collect(r, 'txtDisplayAs_'),
      IncludeDisplay: Collect(r, 'chkIncludeDisplay_', 1), IncludeDetail: Collect(r, 'chkIncludeDetail_', 1),
      DisplayMethod: Collect(r, 'txtDisplayMethod_'), SearchMethod: Collect(r, 'txtSearchMethod_'), NewOrder: order
    }, ColumnsSaved('tblColumns'));
  });
}

function SaveParameterSettings() {
  var r = Rows('tblParameters'), names = Collect(r, 'txtParamName_');
  NewOrder('tblParameters', names, function (order) {
    WS('ParametersUpdate', {
      ProcName: ADM.name, ParamNames: names, DisplayAs: Collect(r, 'txtDisplayAs_'),
      IncludeDisplay: Collect(r, 'chkIncludeDisplay_', 1), Validate: Collect(r, 'chkValidate_', 1),
      ExecuteMethod: Collect(r, 'txtEditMethod_'), NewOrder: order
    }, ColumnsSaved('tblParameters'));
  });
}

/* The methods that fit a column's data type; a click on one puts its expression into the column's field. */
function ShowMethodHelp(methodType, row) {
  ADM.target = 'txt' + methodType + 'Method_' + row;
  WS('GetAvailableMethods', { MethodType: methodType, DataType: val('txtDataType_' + row) }, function (r) { Dlg(r[1], r[0]); });
}

function SetExpression(a) {
  var t = GEID(ADM.target);
  if (t) { t.value = a.textContent; }
  DlgHide();
}

/* Linked tables (of a table) and lookup tables (of a procedure's parameters) */
function EditLinkedTable(type, index) {
  WS('GetLinkedTableEditor', { ObjectType: type, ObjectName: ADM.name, LinkedTableIndex: index }, function (h) {
    Dlg(type == 'table' ? T('linkedtable') : T('lookuptable'), h);
  });
}

function PopLinkedTableColumns() {
  WS('GetColumns', { ObjectName: val('ddlTargetTable') }, function (cols) {
    var o = '';
    for (var i = 0; i < cols.length; i++) { o += '<option value="' + he(cols[i]) + '">' + he(cols[i]) + '</option>'; }
    setHTML('ddlTargetColumn', o);
    setHTML('ddlDisplayColumn', o);
  });
}

function LinkSaved(s) {
  if (s != 'OK') { Msg(s, true); return; }
  DlgHide();
  ManageObject(ADM.type, ADM.name);
}

function SaveLinkedTable(index) {
  WS('SaveLinkedTable', {
    LinkedTableIndex: index, SourceTable: ADM.name, SourceColumn: val('ddlSourceColumn'),
    TargetTable: val('ddlTargetTable'), TargetColumn: val('ddlTargetColumn'), DisplayColumn: val('ddlDisplayColumn')
  }, LinkSaved);
}

function SaveLookupTable(index) {
  WS('SaveLookupTable', {
    LinkedLookupTableIndex: index, ProcName: ADM.name, SourceParam: val('ddlSourceParam'),
    TargetTable: val('ddlTargetTable'), TargetColumn: val('ddlTargetColumn'), DisplayColumn: val('ddlDisplayColumn')
  }, LinkSaved);
}

function DeleteLinkedTable(type, index) {
  if (!confirm(T('confirmdelete'))) { return; }
  WS('DeleteLinkedTable', { ObjType: type, Index: index, ObjectName: ADM.name }, LinkSaved);
}

function DeleteLookupTable(type, index) { DeleteLinkedTable(type, index); }

/* Rescans */
function RescanObject(type, name) {
  WS('RescanObject', { ObjectType: type, ObjectName: name }, function (s) {
    if (s == 'OK') { Msg(T('objectrescanned')); ManageObject(type, name.replace(/''/g, "'")); } else { Msg(s, true); }
  });
}

function RescanDatabase() {
  Msg(T('rescanning'));
  WS('Rescan', {}, function (r) {
    GEID('AdminMessage').style.display = 'none';
    if (r.length > 1) { Dlg(T('rescandatabase'), r[1]); GetObjects(); } else { Msg(r[0]); }
  });
}

/* 3. Scripts (display, edit and search methods) */
function GetScripts() {
  ADM.stype = val('ddlScriptType');
  WS('GetScripts', { ObjectType: ADM.stype }, function (h) { setHTML('ScriptList', h); });
}

function ManageScript(type, name) {
  WS('GetScriptEditor', { ObjectType: type, MethodName: name }, function (h) {
    ADM.stype = type;
    ADM.sname = name;
    setHTML('ScriptConfig', '<div class="Header">' + he(name) + '</div>' + h);
  });
}

function SaveScriptSettings() {
  var name = val('txtMethodName').trim();
  if (name == '') { Msg(T('entername'), true); return; }
  WS('SaveScript', {
    ObjectType: ADM.stype, MethodName: name, AppliesToTypes: val('txtAppliesToTypes'), DefaultForTypes: val('txtDefaultForTypes'),
    EvalExpression: val('txtEvalExpression'), Script: val('txtScript'), Notes: val('txtNotes')
  }, function (s) { Msg(s); GetScripts(); ManageScript(ADM.stype, name); });
}

function DeleteScript() {
  if (!confirm(T('confirmdelete'))) { return; }
  WS('DeleteScript', { ObjectType: ADM.stype, MethodName: ADM.sname }, function (s) {
    Msg(s);
    setHTML('ScriptConfig', '');
    GetScripts();
  });
}

/* 4. SQL tool */
function GetChildObjects() {
  var o = val('ddlDBObjects');
  if (o == '') { setHTML('ChildObjects', ''); return; }
  WS('GetChildObjects', { ObjectName: o }, function (cols) {
    var h = '<table class="tblObjects">';
    for (var i = 0; i < cols.length; i++) {
      var p = cols[i].split('|');
      h += '<tr><td onclick="InsertText(this.title)" title="' + he(p[0]) + '">' + he(p.length > 1 ? p[1] : p[0]) + '</td></tr>';
    }
    setHTML('ChildObjects', h + '</table>');
  });
}

function InsertText(s) {
  var t = GEID('txtQuery'), a = t.selectionStart, b = t.selectionEnd;
  t.value = t.value.substring(0, a) + s + t.value.substring(b);
  t.focus();
  t.selectionStart = t.selectionEnd = a + s.length;
}

function QuerySelect() {
  var o = val('ddlDBObjects').split('|');
  if (o.length < 2) { return; }
  GEID('txtQuery').value = o[0] == 'proc' ? 'EXEC ' + o[1] : 'SELECT TOP 100 * FROM ' + o[1];
}

function GetAlterText() {
  var o = val('ddlDBObjects');
  if (o.split('|')[0] != 'view' && o.split('|')[0] != 'proc') { Msg(T('pickvieworprocedure'), true); return; }
  WS('GetAlterText', { ObjectName: o }, function (s) { GEID('txtQuery').value = s; });
}

function ExecuteQuery() {
  var t = GEID('txtQuery'), s = t.value;
  if (t.selectionEnd > t.selectionStart) { s = s.substring(t.selectionStart, t.selectionEnd); }
  if (s.trim() == '') { return; }
  setHTML('QueryResults', T('running'));
  WS('ExecuteQuery', { Query: s }, function (h) { setHTML('QueryResults', h); });
}

/* 5. Users and roles (users.aspx) */
function InitUsers() {
  WS('GetRoles', {});
  WS('GetUsers', {});
}

function RenderUsers(list) {
  list.sort();
  var h = '<table class="tblObjects">';
  for (var i = 0; i < list.length; i++) { h += '<tr><td onclick="Pick(\'UserList\',this);WS(\'EditUser\',{Username:' + he(q(list[i])) + '})">' + he(list[i]) + '</td></tr>'; }
  setHTML('UserList', h + '</table>');
  NewUser();
}

function DisableUsers(mode) {
  setHTML('UserList', '<p>' + T('usersfrom').replace('[MODE]', he(mode)) + '</p>');
  GEID('UserForm').style.display = 'none';
}

function UserRoleBoxes(roles) {
  var h = '';
  for (var i = 0; i < ADM.roles.length; i++) {
    var r = ADM.roles[i];
    h += '<label><input type="checkbox" name="userrole" value="' + he(r) + '"' + (roles.indexOf(r) != -1 ? ' checked="checked"' : '') + '/> ' + he(r) + '</label><br/>';
  }
  setHTML('UserRoles', h);
}

function NewUser() {
  ADM.user = '';
  GEID('txtUsername').value = '';
  GEID('txtPassword').value = '';
  GEID('btnSaveUser').value = T('adduser');
  GEID('btnDeleteUser').style.display = 'none';
  Pick('UserList', null);
  UserRoleBoxes([]);
}

function EditUser(u) {
  ADM.user = u.Username;
  GEID('txtUsername').value = u.Username;
  GEID('txtPassword').value = u.Password;
  GEID('btnSaveUser').value = T('updateuser');
  GEID('btnDeleteUser').style.display = '';
  UserRoleBoxes(u.Roles || []);
}

function SaveUser() {
  var roles = [], b = document.querySelectorAll('#UserRoles input:checked');
  for (var i = 0; i < b.length; i++) { roles.push(b[i].value); }
  var a = { Username: val('txtUsername').trim(), Password: val('txtPassword'), Roles: roles };
  if (a.Username == '' || a.Password == '') { Msg(T('enterusernamepassword'), true); return; }
  if (ADM.user == '') { WS('AddUser', a); } else { a.OldUsername = ADM.user; WS('UpdateUser', a); }
}

function DeleteUser() {
  if (ADM.user == '' || !confirm(T('confirmdelete'))) { return; }
  WS('DeleteUser', { Username: ADM.user });
}

function UserAdded() { Msg(T('useradded')); WS('GetUsers', {}); }
function UserEdited() { Msg(T('userupdated')); WS('GetUsers', {}); }
function UserDeleted() { Msg(T('userdeleted')); WS('GetUsers', {}); }

function RenderRoles(list) {
  ADM.roles = list.filter(function (r) { return r != ''; }).sort();
  var h = '<table class="tblObjects">';
  for (var i = 0; i < ADM.roles.length; i++) { h += '<tr><td onclick="Pick(\'RoleList\',this);GetRoleOptions(' + he(q(ADM.roles[i])) + ')">' + he(ADM.roles[i]) + '</td></tr>'; }
  setHTML('RoleList', h + '</table>');
  if (GEID('UserRoles') && ADM.user == '') { UserRoleBoxes([]); }
}

function GetRoleOptions(name) {
  if (name == '') { Pick('RoleList', null); }
  WS('GetRoleOptions', { RoleName: name });
}

/* The role editor: r = [tables, views, procedures, (unused), pages, role name, is admin, most objects]. */
function RoleEditor(r, isNew) {
  ADM.role = isNew ? '' : r[5];
  var h = '<div class="Header">' + (isNew ? T('addrole') : he(r[5])) + '</div><table class="tblInstall">';
  h += '<tr><th>' + T('rolename') + '</th><td><input type="text" id="txtRoleName" value="' + he(r[5]) + '"' + (isNew ? '' : ' disabled="disabled"') + '/></td></tr>';
  h += '<tr><th>' + T('isadmin') + '</th><td><input type="checkbox" id="chkIsAdmin"' + (r[6] == 'true' ? ' checked="checked"' : '') + '/></td></tr></table>';
  var sect = function (title, heads, rows) {
    if (rows == '') { return ''; }
    var s = '<div class="Section"><table class="tblInstall tblPermissions"><tr><th>' + title + '</th>';
    for (var i = 0; i < heads.length; i++) { s += '<th>' + T(heads[i]) + '</th>'; }
    return s + '</tr>' + rows + '</table></div>';
  };
  h += sect(T('tables'), ['view', 'edit', 'insert', 'delete', 'detail', 'search'], r[0]);
  h += sect(T('views'), ['view', 'detail', 'search'], r[1]);
  h += sect(T('procedures'), ['execute'], r[2]);
  h += sect(T('pages'), ['execute'], r[4]);
  h += '<p><input type="button" id="btnSaveRole" value="' + T('saverole') + '" onclick="SaveRole()"/> ';
  if (!isNew) { h += '<input type="button" id="btnDeleteRole" value="' + T('deleterole') + '" onclick="DeleteRole()"/>'; }
  setHTML('RoleEditor', h + '</p>');
}

function NewRole(r) { RoleEditor(r, true); }
function UpdateRole(r) { RoleEditor(r, false); }

/* A click on a permission: taking away View takes away the rest of the row; giving any other gives View. */
function chkview(c) {
  var m = c.id.match(/^([a-z]+)(\d+)$/), row = c.parentNode.parentNode.querySelectorAll('input[type=checkbox]');
  if (!m || row.length < 2) { return; }
  if ((m[1] == 'v' || m[1] == 'vv') && !c.checked) {
    for (var i = 1; i < row.length; i++) { row[i].checked = false; }
  } else if (c.checked && c != row[0]) { row[0].checked = true; }
}

/* Reads one kind of permission from the rows of the role editor, as "true" or "false". */
function Perm(names, prefix) {
  var a = [];
  for (var i = 0; i < names.length; i++) { a.push(String(chk(prefix + i))); }
  return a;
}

function Names(prefix) {
  var a = [];
  for (var i = 0; GEID(prefix + i); i++) { a.push(GEID(prefix + i).value); }
  return a;
}

function SaveRole() {
  var t = Names('tn'), v = Names('tnv'), p = Names('tnp'), g = Names('tng');
  var a = {
    RoleName: val('txtRoleName').trim(), IsAdmin: chk('chkIsAdmin'),
    TableNames: t, View: Perm(t, 'v'), Edit: Perm(t, 'e'), Insert: Perm(t, 'i'), Delete: Perm(t, 'd'), Detail: Perm(t, 't'), Search: Perm(t, 's'),
    ViewNames: v, ViewView: Perm(v, 'vv'), ViewDetail: Perm(v, 'vd'), ViewSearch: Perm(v, 'vs'),
    ProcNames: p, Execute: Perm(p, 'x'), PageNames: g, PGExecute: Perm(g, 'g')
  };
  if (a.RoleName == '') { Msg(T('enterrolename'), true); return; }
  if (ADM.role == '' && ADM.roles.indexOf(a.RoleName) != -1) { Msg(T('roleexists'), true); return; }
  WS(ADM.role == '' ? 'AddRole' : 'UpdateRole', a);
}

function DeleteRole() {
  if (!confirm(T('confirmdelete'))) { return; }
  WS('DeleteRole', { RoleName: ADM.role });
}

function RoleAdded() { Msg(T('roleadded')); ADM.role = val('txtRoleName').trim(); WS('GetRoles', {}); GetRoleOptions(ADM.role); }
function RoleAddedWarn() { Msg(T('rolelimit'), true); RoleAdded(); }
function RoleUpdated() { Msg(T('roleupdated')); GetRoleOptions(ADM.role); }
function RoleUpdatedWarn() { Msg(T('rolelimit'), true); GetRoleOptions(ADM.role); }
function RoleDeleted() { Msg(T('roledeleted')); ADM.role = ''; setHTML('RoleEditor', ''); WS('GetRoles', {}); WS('GetUsers', {}); }

function showusersinrole() {
  if (ADM.role == '') { Msg(T('pickrole'), true); return; }
  WS('GetUsersInRole', { RoleName: ADM.role });
}

function ShowUsersInRole(list) {
  var h = '<ul>';
  for (var i = 0; i < list.length; i++) { h += '<li>' + he(list[i]) + '</li>'; }
  Dlg(T('usersinrole').replace('[ROLE]', he(ADM.role)), list.length ? h + '</ul>' : '<p>' + T('nousersinrole') + '</p>');
}

/* 6. Translations (translations.aspx) */
function RenderTranslationSets(list) {
  var h = '<table class="tblObjects">';
  for (var i = 0; i < list.length; i++) {
    var p = list[i].split('|');
    h += '<tr><td onclick="Pick(\'TranslationSets\',this);WS(\'GetTranslationsEditor\',{Language:' + he(q(p[0])) + '})">' + he(p[0]) + ' <small>(' + he(p[1]) + ')</small></td></tr>';
  }
  setHTML('TranslationSets', h + '</table>');
}

function RenderTranslationEditor(r) {
  ADM.lang = r[1];
  var h = '<div class="Header">' + he(r[1]) + '</div><p>' + T('translationhelp') + '</p>';
  h += '<p><input type="button" id="btnSaveTranslations" value="' + T('savetranslations') + '" onclick="SaveTranslations()"/></p>';
  h += '<table class="tblInstall tblTranslations"><tr><th>' + he(r[0]) + '</th><th>' + he(r[1]) + '</th></tr>' + r[2] + '</table>';
  setHTML('TranslationEditor', h + '<p><input type="button" value="' + T('savetranslations') + '" onclick="SaveTranslations()"/></p>');
}

/* Edits one translation in place. */
function e_t(d) {
  if (d.querySelector('textarea')) { return; }
  var t = document.createElement('textarea');
  t.value = d.innerHTML;
  t.onblur = function () { d.innerHTML = t.value; d.className = 'l_t'; };
  d.innerHTML = '';
  d.appendChild(t);
  t.focus();
}

/* Takes the English text for one translation. */
function ATI(i) {
  var d = GEID('tran_' + i);
  d.innerHTML = GEID('english_' + i).innerHTML;
  d.className = 'l_t';
}

function SaveTranslations() {
  var a = [], d = document.querySelectorAll('#TranslationEditor div[token]');
  for (var i = 0; i < d.length; i++) {
    var t = d[i].querySelector('textarea');
    if (t) { t.onblur(); }
    if (d[i].className.indexOf('notset') == -1) { a.push(d[i].getAttribute('token') + '|' + d[i].innerHTML); }
  }
  WS('SaveTranslations', { Language: ADM.lang, TokenValues: a });
}

function TranslationsSaved(s) { Msg(s); }

function AddTranslationSet() {
  var l = val('txtNewLanguage').trim();
  if (l == '') { Msg(T('entername'), true); return; }
  WS('AddTranslationSet', { Language: l, CultureCode: val('txtCultureCode').trim() });
}

function TranslationSetAdded() {
  Msg(T('translationsetadded'));
  WS('GetTranslationSets', {});
  WS('GetTranslationsEditor', { Language: val('txtNewLanguage').trim() });
}

/* 7. Activity report (reporting.aspx) */
function SetReporting() {
  var a = {}, f = document.querySelectorAll('#ReportingSwitches [name]');
  for (var i = 0; i < f.length; i++) { a[f[i].name] = f[i].checked; }
  WS('SetReporting', a);
}

function ReportingSet(r) {
  if (r[0] == 'OK') { Msg(r[1]); return; }
  GEID('chkActive').checked = false;
  Msg(T('reportingneedssmtp'), true);
}
/*</script>*/
