// Configure page (Admin/Configure): tabs, their menus and pages through AjaxAdmin. A page's own controls post to
// configure/{tab}/{subTab}/{savedata,saveproperty,getproperty,editor,add,delete,deleteform,deletemessage,resequence}
// with the generic data-ajax attributes of site.js; data-then="page" shows the page again after a change.
var Admin = (function () {
    var configure = document.getElementById('configure');
    var state = { tab: null, subTab: null, template: configure.getAttribute('data-template') };

    function select(nav, tab) {
        Array.prototype.forEach.call(nav.querySelectorAll('[data-tab]'), function (item) {
            item.className = item.getAttribute('data-tab') === tab ? 'selected' : 'normal';
        });
    }

    function openPage(subTab) {
        state.subTab = subTab;
        select(document.getElementById('configure-menu'), subTab);
        Gemini.get('configure/tab/' + state.tab + '/' + subTab + '?template=' + encodeURIComponent(state.template || ''), function (response) {
            Gemini.put('#configure-page', Gemini.pick(response, 'Page'));
        });
    }

    function openTab(tab) {
        state.tab = tab;
        select(document.getElementById('configure-tabs'), tab);
        Gemini.get('configure/tab/' + tab, function (response) {
            var menu = Gemini.put('#configure-menu', Gemini.pick(response, 'Menu'));
            var first = menu.querySelector('[data-tab]');
            Gemini.put('#configure-page', '');
            if (first) openPage(first.getAttribute('data-tab'));
        });
    }

    // The address of an action of the page shown: configure/{tab}/{subTab}/{action}
    function url(action) {
        return 'configure/' + state.tab + '/' + state.subTab + '/' + action;
    }

    configure.addEventListener('click', function (event) {
        var item = event.target.closest('[data-tab]');
        if (!item) return;
        if (item.parentNode.id === 'configure-tabs') openTab(item.getAttribute('data-tab'));
        else if (item.parentNode.id === 'configure-menu') openPage(item.getAttribute('data-tab'));
    });

    // A template chosen on a Templates page shows that page for the template
    configure.addEventListener('change', function (event) {
        if (event.target.name !== 'template') return;
        state.template = event.target.value;
        openPage(state.subTab);
    });

    Gemini.then.page = function () { Gemini.closePopup(); openPage(state.subTab); };

    openTab('People');

    return { state: state, url: url, openTab: openTab, openPage: openPage };
})();

// Issue 24: the System, Apps and Help desk (Breeze) tabs' pages and editors (Views/Admin/Menu/{System,Apps,Breeze}).
(function () {
    var configure = document.getElementById('configure');
    if (!configure) return;

    function text(html) { var div = document.createElement('div'); div.innerHTML = html; return div.textContent; }

    // An answer that is an address (an OAuth2 sign-in of E-mail, a mailbox or an SMTP server) is followed
    Gemini.then.oauth = function (response) {
        var answer = Gemini.pick(response);
        if (/^https?:\/\//.test(answer)) location.href = answer;
    };
    // Licensing: an empty answer means the key was added
    Gemini.then.license = function (response) { if (!Gemini.pick(response)) Gemini.then.page(); };
    // Help desk SMTP server: an empty answer means the test message went out
    Gemini.then.smtpTest = function (response) {
        if (!Gemini.pick(response)) Gemini.put('#smtp-server-result', 'Saved; the test message was sent.');
    };

    document.addEventListener('click', function (event) {
        var target = event.target;
        // Editors' "Close": shows the page again with what was saved
        if (target.closest('[data-page]')) { Gemini.then.page(); return; }
        // Help desk lists: the code's own question (deletemessage), then delete
        var link = target.closest('a[data-delete]');
        if (link) {
            event.preventDefault();
            Gemini.get(link.getAttribute('href'), function (response) {
                if (!confirm(text(Gemini.pick(response, 'Message')))) return;
                Gemini.post(link.getAttribute('href').replace('/deletemessage', '/delete'), {}, Gemini.then.page);
            });
            return;
        }
        // Alert template editor: the type's default template (getemailtemplate)
        if (target.closest('[data-alert-default]')) {
            var form = target.closest('form');
            Gemini.get(Admin.url('getemailtemplate') + '?alertType=' + form.elements.Type.value, function (response) {
                var html = Gemini.pick(response, 'Message');
                if (html) form.elements.content.value = html; else Gemini.message('There is no default template of this type.');
            });
            return;
        }
        // Mailbox editor: the IMAP folders with the values typed
        if (target.closest('[data-imap-folders]')) {
            event.preventDefault();
            Gemini.post('configure/Breeze/Mailbox/editor?t=imap', target.closest('form'), function (response) {
                Gemini.put('#imap-folders', Gemini.pick(response, 'Message'));
            });
        }
    });

    document.addEventListener('change', function (event) {
        var target = event.target;
        // Workspaces: the workspaces of the chosen user, to move
        if (target.id === 'workspace-user') {
            Gemini.get('configure/System/AppNav/add?mode=userworkspace&userid=' + encodeURIComponent(target.value), function (response) {
                Gemini.put('#user-workspaces', Gemini.pick(response, 'Message'));
            });
        }
        // Mailbox editor: the item types follow the project or the queue
        if (target.form && target.form.id === 'mailbox-form' && (target.name === 'Project' || target.name === 'Queue')) {
            Gemini.post('configure/Breeze/Mailbox/editor?t=itype', { Project: target.form.elements.Project.value, Queue: target.form.elements.Queue.value }, function (response) {
                Gemini.put('#mailbox-issue-types', Gemini.pick(response, 'Message'));
            });
        }
    });

    // Translations: shows only the rows that hold the text typed
    document.addEventListener('input', function (event) {
        if (event.target.id !== 'translation-filter') return;
        var word = event.target.value.toLowerCase();
        Array.prototype.forEach.call(document.querySelectorAll('#translations tr[data-key]'), function (row) {
            row.hidden = word && row.textContent.toLowerCase().indexOf(word) < 0;
        });
    });
})();
