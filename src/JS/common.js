/* Shared browser helpers: element lookup, a hashtable, translations, messages and the JSON calls to the web services. */

function GEID(id) { return document.getElementById(id); }

function Hashtable() { this.items = {}; this.keys = []; }
Hashtable.prototype.put = function (k, v) {
  if (!Object.prototype.hasOwnProperty.call(this.items, k)) this.keys.push(k);
  this.items[k] = v;
};
Hashtable.prototype.get = function (k) {
  return Object.prototype.hasOwnProperty.call(this.items, k) ? this.items[k] : null;
};
Hashtable.prototype.containsKey = function (k) { return Object.prototype.hasOwnProperty.call(this.items, k); };
Hashtable.prototype.remove = function (k) {
  if (!this.containsKey(k)) return;
  delete this.items[k];
  this.keys.splice(this.keys.indexOf(k), 1);
};
Hashtable.prototype.each = function (f) {
  for (var i = 0; i < this.keys.length; i++) f(this.keys[i], this.items[this.keys[i]]);
};

/* The text of a JS_ token from Translations (GetSettings.aspx?translations). */
function T(token) {
  if (typeof Translations != "undefined" && Translations[token] != null) return Translations[token];
  return token;
}

function he(s) {
  if (s == null) return "";
  return String(s).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;").replace(/'/g, "&#39;");
}

/* A string for a JavaScript literal inside an HTML attribute: onclick="f('...')". */
function ja(s) { return he(String(s).replace(/\\/g, "\\\\").replace(/'/g, "\\'")); }

function ShowMessage(text, isError) {
  var m = GEID("message");
  if (!m) {
    m = document.createElement("div");
    m.id = "message";
    document.body.appendChild(m);
  }
  m.className = isError ? "msgerror" : "msginfo";
  m.innerHTML = he(text) + " <a class=\"msgclose\" onclick=\"this.parentNode.style.display='none'\">&#215;</a>";
  m.style.display = "block";
  clearTimeout(ShowMessage.timer);
  if (!isError) ShowMessage.timer = setTimeout(function () { m.style.display = "none"; }, 4000);
}

/* Handler of answers that carry only a message (errors among them). */
function DefaultHandler(Response, d) {
  if (Response === true || Response == null) return;
  ShowMessage(typeof Response == "string" ? Response : JSON.stringify(Response), d ? d.IsError : false);
}

function MessageAndRedirect(Response) {
  ShowMessage(Response[1], true);
  setTimeout(function () { document.location.href = Response[0]; }, 1500);
}

/* POST a [ScriptService] web method with a JSON body of its named arguments.
   Answers of type Utility.ResponseObject go to the function their Handler names,
   others (and those with no Handler) to callback(result, answer, context). */
function CallServer(url, args, context, callback) {
  var x = new XMLHttpRequest();
  x.open("POST", url, true);
  x.setRequestHeader("Content-Type", "application/json; charset=utf-8");
  x.onreadystatechange = function () {
    if (x.readyState != 4) return;
    Busy(-1);
    var r = null;
    try { r = JSON.parse(x.responseText); } catch (e) { }
    if (x.status != 200 || r == null) {
      ShowMessage((r && r.Message) ? r.Message : T("JS_servererror") + " (" + x.status + ")", true);
      return;
    }
    HandleResponse(r.d, context, callback);
  };
  Busy(1);
  x.send(JSON.stringify(args || {}));
}

function HandleResponse(d, context, callback) {
  if (d && typeof d == "object" && "Handler" in d && "IsError" in d) {
    if (d.Type == 11) { MessageAndRedirect(d.Response); return; }
    if (d.IsError) { DefaultHandler(d.Response, d, context); return; }
    var h = d.Handler ? window[d.Handler] : null;
    if (typeof h == "function") h(d.Response, d, context);
    else if (callback) callback(d.Response, d, context);
    return;
  }
  if (callback) callback(d, null, context);
}

function Busy(n) {
  Busy.count = (Busy.count || 0) + n;
  document.documentElement.className = Busy.count > 0 ? "busy" : "";
}
