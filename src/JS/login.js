// The login page: CheckLogin and SendPassword through LoginServer.asmx.

var LOGIN = {
    call: function (method, args, done) {
        fetch('LoginServer.asmx/' + method, {
            method: 'POST',
            headers: { 'Content-Type': 'application/json; charset=utf-8' },
            body: JSON.stringify(args)
        }).then(function (r) {
            return r.json().then(function (j) {
                if (r.ok) done(j.d); else LOGIN.message(j.Message || r.statusText);
            });
        }).catch(function (e) { LOGIN.message(e.message); });
    },

    // answers of type Utility.ResponseObject: follow a redirect, show an error, or call the named handler
    respond: function (r) {
        if (r.Type == 11) {
            alert(r.Response[1]);
            location.href = r.Response[0];
        } else if (r.IsError && typeof r.Response == 'string') {
            LOGIN.message(r.Response);
        } else if (window[r.Handler]) {
            window[r.Handler](r.Response);
        }
    },

    message: function (text, ok, id) {
        var p = GEID(id || 'loginMessage');
        p.textContent = text;
        p.className = ok ? 'message ok' : 'message';
    },

    login: function () {
        LOGIN.message('');
        LOGIN.call('CheckLogin', {
            Username: GEID('txtUsername').value, Password: GEID('txtPassword').value, Language: GEID('lstLanguage').value
        }, LOGIN.respond);
    },

    sendPassword: function () {
        LOGIN.message(Translations.JS_wait, true, 'forgotMessage');
        LOGIN.call('SendPassword', { Username: GEID('txtForgotUsername').value }, function (text) {
            LOGIN.message(text, true, 'forgotMessage');
        });
    },

    cookie: function (name, value) {
        document.cookie = name + '=' + value + ';path=/;max-age=' + (value ? 2592000 : 0);
    },

    tab: function (a) {
        var links = document.querySelectorAll('.tabs a');
        for (var i = 0; i < links.length; i++) {
            links[i].className = links[i] == a ? 'current' : '';
            GEID(links[i].hash.substring(1)).hidden = links[i] != a;
        }
    }
};

function LoginResult(success) {
    if (success) {
        var remember = GEID('chkRemember').checked;
        LOGIN.cookie('un', remember ? GEID('txtUsername').value : '');
        LOGIN.cookie('pw', remember ? GEID('txtPassword').value : '');
        location.href = 'default.aspx';
        return;
    }
    LoginAttempts++;
    LOGIN.message(LoginAttempts >= 3 ? Translations.JS_login_locked : Translations.JS_login_failed);
}

document.addEventListener('DOMContentLoaded', function () {
    var links = document.querySelectorAll('.tabs a');
    for (var i = 0; i < links.length; i++) {
        links[i].onclick = function () { LOGIN.tab(this); return false; };
    }
    if (LoginAttempts >= 3) LOGIN.message(Translations.JS_login_locked);
    GEID('txtUsername').focus();
});
