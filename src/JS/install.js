// The install wizard: settings, users and publishing through SQLCMS.asmx and publish.aspx.

var INSTALLER = {
    step: 1,
    // the column pickers each table picker fills
    tableColumns: {
        lstUserTable: ['lstUserIDColumn', 'lstUsernameColumn', 'lstPasswordColumn', 'lstUsergroupIDColumn'],
        lstRoleTable: ['lstRoleIDColumn', 'lstRoleNameColumn'],
        lstRoleMapTable: ['lstRoleMapUserIDColumn', 'lstRoleMapRoleIDColumn']
    },

    call: function (method, args, done) {
        INSTALLER.errors([]);
        fetch('SQLCMS.asmx/' + method, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json; charset=utf-8' },
            body: JSON.stringify(args || {})
        }).then(function (r) {
            return r.json().then(function (j) {
                if (r.ok) done(j.d); else INSTALLER.errors([j.Message || r.statusText]);
            });
        }).catch(function (e) { INSTALLER.errors([e.message]); });
    },

    go: function (n) {
        for (var i = 1; i <= 4; i++) GEID('step' + i).hidden = i != n;
        var steps = GEID('steps').children;
        for (i = 0; i < steps.length; i++) steps[i].className = i == n - 1 ? 'current' : '';
        INSTALLER.step = n;
        INSTALLER.errors([]);
    },

    errors: function (list) {
        var ul = GEID('step' + INSTALLER.step).querySelector('.errors');
        if (!ul) return;
        ul.innerHTML = '';
        list.forEach(function (e) {
            var li = document.createElement('li');
            li.textContent = e;
            ul.appendChild(li);
        });
    },

    radio: function (name) { return document.querySelector('input[name=' + name + ']:checked').value; },

    toggle: function () {
        var c = INSTALLER.radio('ConnectMode'), u = INSTALLER.radio('UserMode'), s = INSTALLER.radio('SecurityMode');
        GEID('connect0').hidden = c != '0';
        GEID('connect1').hidden = c != '1';
        GEID('user0').hidden = u != '0';
        GEID('user1').hidden = u != '1';
        GEID('security0').hidden = s != '0';
        GEID('security1').hidden = s != '1';
    },

    dialog: {
        show: function (html) { GEID('dialogBody').innerHTML = html; GEID('dialog').hidden = false; },
        hide: function () { GEID('dialog').hidden = true; }
    },

    servers: function () {
        INSTALLER.dialog.show(Translations.JS_wait);
        INSTALLER.call('GetSQLDataSources', {}, INSTALLER.dialog.show);
    },

    databases: function () {
        INSTALLER.dialog.show(Translations.JS_wait);
        INSTALLER.call('GetSQLDatabases', {
            Server: GEID('txtServer').value, AuthenticationMode: GEID('lstAuthentication').value,
            Username: GEID('txtUsername').value, Password: GEID('txtPassword').value
        }, INSTALLER.dialog.show);
    },

    saveSettings: function () {
        var v = function (id) { return GEID(id).value; };
        INSTALLER.call('SaveSettings1', {
            ProjectName: v('txtProjectName'), Language: v('lstLanguage'), DateFormat: v('txtDateFormat'),
            TimeZoneOffset: v('txtTimeZoneOffset'), Currency: v('txtCurrency'), StoredProcPrefix: v('txtPrefix'),
            SMTPServer: v('txtSMTPServer'), SMTPPort: v('txtSMTPPort'), SMTPUsername: v('txtSMTPUsername'),
            SMTPPassword: v('txtSMTPPassword'), EmailAddress: v('txtEmail'),
            ConnectMode: parseInt(INSTALLER.radio('ConnectMode'), 10), ServerType: v('lstServerType'),
            SQLServer: v('txtServer'), AuthenticationMode: v('lstAuthentication'), SQLUsername: v('txtUsername'),
            SQLPassword: v('txtPassword'), SQLDatabaseName: v('txtDatabaseName'), SQLConnectionString: v('txtConnectionString'),
            ExcludeTables: v('txtExcludeTables'), ExcludeViews: v('txtExcludeViews'), ExcludeProcs: v('txtExcludeProcs')
        }, function (r) {
            if (r[0] != 'OK') return INSTALLER.errors(r);
            INSTALLER.go(3);
            INSTALLER.call('GetTables', {}, function (tables) {
                for (var id in INSTALLER.tableColumns) {
                    INSTALLER.fill(GEID(id), tables);
                    INSTALLER.columns(GEID(id));
                }
            });
        });
    },

    fill: function (select, list) {
        select.innerHTML = '';
        [['-1', Translations.JS_install_choose]].concat(list.map(function (x) { return [x, x]; })).forEach(function (o) {
            select.appendChild(new Option(o[1], o[0]));
        });
    },

    columns: function (select) {
        var targets = INSTALLER.tableColumns[select.id];
        var fillAll = function (cols) { targets.forEach(function (id) { INSTALLER.fill(GEID(id), cols); }); };
        if (select.value == '-1') return fillAll([]);
        INSTALLER.call('GetColumns', { TableName: select.value }, fillAll);
    },

    saveUsers: function () {
        var v = function (id) { return GEID(id).value || '-1'; };
        INSTALLER.call('SaveSettings2', {
            UserMode: parseInt(INSTALLER.radio('UserMode'), 10),
            UsernameLogin: GEID('txtAdminUsername').value, PasswordLogin: GEID('txtAdminPassword').value,
            UserTable: v('lstUserTable'), UserIDColumn: v('lstUserIDColumn'), UsernameColumn: v('lstUsernameColumn'),
            PasswordColumn: v('lstPasswordColumn'), RoleTable: v('lstRoleTable'), RoleIDColumn: v('lstRoleIDColumn'),
            RoleNameColumn: v('lstRoleNameColumn'), SecurityMode: parseInt(INSTALLER.radio('SecurityMode'), 10),
            UsergroupIDColumn: v('lstUsergroupIDColumn'), RoleMapTable: v('lstRoleMapTable'),
            RoleMapUserIDColumn: v('lstRoleMapUserIDColumn'), RoleMapRoleIDColumn: v('lstRoleMapRoleIDColumn')
        }, function (r) {
            if (r[0] != 'OK') return INSTALLER.errors(r);
            INSTALLER.go(4);
        });
    },

    // publish.aspx runs in the frame and reports through the four functions below
    publish: function () {
        INSTALLER.ResetProgress();
        GEID('progress').innerHTML = '';
        GEID('track').textContent = Translations.JS_install_publishing;
        GEID('btnPublish').hidden = GEID('btnBack4').hidden = true;
        GEID('frmPublish').src = 'publish.aspx?r=' + new Date().getTime();
    },

    ShowProgress: function (html) {
        var p = GEID('progress');
        p.insertAdjacentHTML('beforeend', html);
        p.scrollTop = p.scrollHeight;
        var last = p.lastChild || {}, stage = /(\d+) of (\d+)/.exec(last.textContent);
        if (last.className == 'header' && stage) GEID('barfill').style.width = (100 * stage[1] / stage[2]) + '%';
    },

    Track: function (message) {
        try { message = decodeURIComponent(message.replace(/\+/g, ' ')); } catch (e) { }
        GEID('track').textContent = message.replace(/<br\/>/g, '\n');
        if (message.indexOf('Install Complete') == 0) {
            GEID('barfill').style.width = '100%';
            GEID('lnkLogin').hidden = false;
        }
    },

    ResetProgress: function () {
        GEID('barfill').style.width = '0';
        GEID('btnPublish').hidden = GEID('btnBack4').hidden = false;
    },

    FailAlert: function () {
        INSTALLER.errors([Translations.JS_install_failed]);
    }
};
