// Dashboard: choosing a project label reloads the project list (AjaxAccount.GetProjectViewForLabel).
(function () {
    var select = document.getElementById('project-label');
    var list = document.getElementById('dashboard-projects');

    if (!select || !list) return;

    select.addEventListener('change', function () {
        var request = new XMLHttpRequest();
        request.open('POST', select.getAttribute('data-url'));
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        request.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
        request.onload = function () {
            if (request.status !== 200) return;
            var response = JSON.parse(request.responseText);
            if (response.Success) list.innerHTML = response.Result.content;
        };
        request.send('labelId=' + encodeURIComponent(select.value));
    });
})();

// Generic helpers for the pages' Ajax actions. The controllers answer { Success, Message, Result }
// (BaseController.Json); Result names the HTML it carries (Grid, Popup, Html, Message, Page, ...).
var Gemini = (function () {
    var root = document.documentElement.getAttribute('data-root') || '/';

    // Shows a message in the page's message bar; an empty text hides it, and list items (the password
    // policy's rules) show as a list.
    function message(text) {
        var bar = document.getElementById('site-message');
        if (!bar) return;
        bar.textContent = text || '';
        if (/^<li>[\s\S]*<\/li>$/.test(text)) {
            var list = document.createElement('ul');
            text.slice(4, -5).split('</li><li>').forEach(function (rule) { list.appendChild(document.createElement('li')).textContent = rule; });
            bar.replaceChildren(list);
        }
        bar.hidden = !text;
    }

    function toForm(data) {
        if (data === undefined || data === null || data instanceof FormData) return data || null;
        if (data.tagName === 'FORM') return new FormData(data);
        var form = new FormData();
        Object.keys(data).forEach(function (key) {
            var value = data[key];
            if (Array.isArray(value)) value.forEach(function (v) { form.append(key, v); });
            else if (value !== undefined && value !== null) form.append(key, value);
        });
        return form;
    }

    // Sends a request to an action of this site (a path relative to the site root, or absolute) and
    // calls done(response) when the answer is not a refusal; a refusal shows its Message.
    function send(method, url, data, done) {
        var request = new XMLHttpRequest();
        request.open(method, /^(\/|https?:)/.test(url) ? url : root + url);
        request.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
        request.onload = function () {
            var response;
            try { response = JSON.parse(request.responseText); }
            catch (e) { response = { Success: request.status < 400, Message: request.statusText, Result: request.responseText }; }
            if (response === null || typeof response !== 'object') response = { Success: true, Result: response };
            if (response.Success === false || response.success === false) {
                message(response.Message || response.message || response.msg || 'The request was refused.');
                return;
            }
            message('');
            if (done) done(response);
        };
        request.onerror = function () { message('The site did not answer.'); };
        request.send(method === 'GET' ? null : toForm(data));
    }

    // The HTML a response carries: Result[name] (a dotted name reads deeper: 'data.modal'), or Result itself when it is text.
    function pick(response, name) {
        var result = response.Result;
        if (result !== null && typeof result === 'object') {
            result = name ? name.split('.').reduce(function (value, key) { return value === undefined || value === null ? value : value[key]; }, result)
                : (result.Html || result.Message || result.data);
        }
        return result === undefined || result === null ? '' : String(result);
    }

    // Puts HTML into an element (a selector or the element); the popup shows itself when filled.
    function put(target, html) {
        var element = typeof target === 'string' ? document.querySelector(target) : target;
        if (!element) return null;
        element.innerHTML = html;
        if (element.id === 'site-popup') element.hidden = false;
        return element;
    }

    function closePopup() {
        var popup = document.getElementById('site-popup');
        if (popup) { popup.hidden = true; popup.innerHTML = ''; }
    }

    // What to do after a declarative request succeeds: data-then names a function of Gemini.then.
    var then = {
        reload: function () { location.reload(); },
        close: closePopup,
        // The profile saved (AjaxAccount.UserProfile): a new name or culture shows on the page again
        profileSaved: function (response) {
            var saved = response.Result.data || {};
            if (saved.reload || saved.cultureChange) location.reload(); else closePopup();
        }
    };

    // Runs the request an element describes:
    //   data-ajax on a form (its action and fields) or a link (its href, GET unless data-method="post");
    //   data-confirm asks first; data-target and data-result put Result[data-result] into the target;
    //   data-then calls Gemini.then[name](response, element) after a success.
    function run(element, data) {
        var question = element.getAttribute('data-confirm');
        if (question && !confirm(question)) return;
        var isForm = element.tagName === 'FORM';
        var url = isForm ? element.getAttribute('action') : (element.getAttribute('data-url') || element.getAttribute('href'));
        var method = (element.getAttribute('data-method') || (isForm ? element.getAttribute('method') || 'post' : 'get')).toUpperCase();
        send(method, url, data || (isForm ? new FormData(element) : null), function (response) {
            var target = element.getAttribute('data-target');
            if (target) put(target, pick(response, element.getAttribute('data-result')));
            (element.getAttribute('data-then') || '').split(' ').forEach(function (name) {
                if (then[name]) then[name](response, element);
            });
        });
    }

    document.addEventListener('submit', function (event) {
        if (!event.target.hasAttribute('data-ajax')) return;
        event.preventDefault();
        run(event.target);
    });

    document.addEventListener('click', function (event) {
        var element = event.target.closest ? event.target.closest('[data-ajax]') : null;
        if (!element || element.tagName === 'FORM') {
            if (event.target.closest && event.target.closest('[data-close]')) closePopup();
            return;
        }
        event.preventDefault();
        run(element);
    });

    return { root: root, message: message, send: send, get: function (url, done) { send('GET', url, null, done); },
        post: function (url, data, done) { send('POST', url, data, done); }, pick: pick, put: put, run: run,
        then: then, closePopup: closePopup };
})();
