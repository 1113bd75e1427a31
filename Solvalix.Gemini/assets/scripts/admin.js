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

    // After a savedata: a builder refuses with a text (Result "DUPE" or a message) or with Result.Success false
    // inside a successful answer; anything else shows the page again.
    Gemini.then.saved = function (response) {
        var result = response.Result;
        if (result && typeof result === 'object' && result.Success === false) Gemini.message(result.Message);
        else if (typeof result === 'string' && result !== '') Gemini.message(result === 'DUPE' ? 'That name exists already.' : result);
        else Gemini.then.page();
    };

    // data-delete="id" (with data-params="name=value&..." for more fields): the builder's deletemessage in the
    // popup, then a form that posts delete with the id, the params and the popup's own fields. These requests
    // carry the template shown, as the Templates builders read it (GetTemplateId: Request["Template"]).
    function remove(element) {
        var id = element.getAttribute('data-delete');
        var params = element.getAttribute('data-params') || '';
        Gemini.get(url('deletemessage') + '?id=' + encodeURIComponent(id) + '&template=' + encodeURIComponent(state.template || '') + (params ? '&' + params : ''), function (response) {
            var form = '<form data-ajax action="' + url('delete') + '" data-then="page">' + Gemini.pick(response) +
                '<input type="hidden" name="id" value="' + id + '" /><input type="hidden" name="template" value="' + (state.template || '') + '" />';
            params.split('&').forEach(function (pair) {
                var parts = pair.split('=');
                if (parts[0]) form += '<input type="hidden" name="' + parts[0] + '" value="' + decodeURIComponent((parts[1] || '').replace(/\+/g, ' ')) + '" />';
            });
            Gemini.put('#site-popup', form + '<p><button type="submit">Delete</button> <button type="button" data-close>Cancel</button></p></form>');
        });
    }

    // data-property="Name" data-id="3" on a field of a page: a change posts saveproperty (a checkbox as true/false).
    function saveProperty(field) {
        var value = field.type === 'checkbox' ? String(field.checked) : field.value;
        Gemini.post(url('saveproperty'), { id: field.getAttribute('data-id'), property: field.getAttribute('data-property'), value: value, template: state.template },
            function () { openPage(state.subTab); });
    }

    document.addEventListener('click', function (event) {
        var element = event.target.closest('[data-delete]');
        if (element) { event.preventDefault(); remove(element); }
    });

    document.addEventListener('change', function (event) {
        if (event.target.hasAttribute('data-property')) saveProperty(event.target);
    });

    openTab('People');

    return { state: state, url: url, openTab: openTab, openPage: openPage };
})();

// People and Projects tabs (issue 22)
(function () {
    // People › Groups: after saving a project's members, show the group's members again
    Gemini.then.groupmembers = function (response, form) {
        Gemini.get('configure/People/ProjectGroups/editor?mode=members&id=' + form.elements['PGPICKER-GROUP'].value, function (answer) {
            Gemini.put('#site-popup', Gemini.pick(answer, 'Message'));
        });
    };

    // People › Organizations: a list with data-join="Users" keeps the hidden field Users as its "|" joined choice
    document.addEventListener('change', function (event) {
        var list = event.target, name = list.getAttribute && list.getAttribute('data-join');
        if (!name) return;
        list.form.elements[name].value = Array.prototype.filter.call(list.options, function (option) { return option.selected; })
            .map(function (option) { return option.value; }).join('|');
    });

    // Projects › Projects, change template: choosing another template shows its values to map to
    document.addEventListener('change', function (event) {
        var select = event.target;
        if (select.name !== 'SelectedTemplate' || !select.hasAttribute('data-url')) return;
        Gemini.get(select.getAttribute('data-url') + select.value, function (answer) {
            Gemini.put('#site-popup', Gemini.pick(answer, 'Message'));
        });
    });
})();

// Templates and Rules & SLA tabs (issue 23): the template actions, the lists that editors send as JSON (screens,
// workflow, menu, rule conditions and actions), questions the server words (deletemessage) and editors that reload.
(function () {
    var page = document.getElementById('configure-page');

    function each(root, selector, fn) { Array.prototype.forEach.call(root.querySelectorAll(selector), fn); }
    function selected(select) { return Array.prototype.filter.call(select.options, function (o) { return o.selected; }).map(function (o) { return o.value; }); }
    function number(input) { var n = parseInt(input.value, 10); return isNaN(n) ? 1000 : n; }
    function sorted(rows) {
        return rows.map(function (row, i) { return { row: row, i: i, order: number(row.querySelector('.order')) }; })
            .sort(function (a, b) { return a.order - b.order || a.i - b.i; }).map(function (x) { return x.row; });
    }

    // After a template is duplicated (Result is the new template's id), deleted or loaded: show the page again
    Gemini.then.templates = function (response) {
        var id = response ? Gemini.pick(response) : '';
        Admin.state.template = /^\d+$/.test(id) ? id : '';
        Gemini.then.page();
    };

    // Taxonomy: the page for the template and language chosen
    function taxonomy() {
        Gemini.get('configure/tab/Templates/Taxonomy?template=' + encodeURIComponent(Admin.state.template || '') +
            '&language=' + encodeURIComponent(Admin.state.language || ''), function (response) {
            Gemini.put('#configure-page', Gemini.pick(response, 'Page'));
        });
    }
    Gemini.then.taxonomy = taxonomy;

    // Custom field lookup values: show the lookup editor again after a change
    Gemini.then.lookup = function (response, element) {
        var editor = element.closest('[data-reload]');
        Gemini.get(editor.getAttribute('data-reload'), function (r) { Gemini.put('#site-popup', Gemini.pick(r, 'Message')); });
    };

    // data-ask="url": the server words the question (deletemessage, as text); when confirmed, the element's request runs
    document.addEventListener('click', function (event) {
        var element = event.target.closest && event.target.closest('[data-ask]');
        if (!element) return;
        event.preventDefault();
        Gemini.get(element.getAttribute('data-ask'), function (response) {
            var question = document.createElement('div');
            question.innerHTML = Gemini.pick(response).replace(/<br\s*\/?>/gi, '\n');
            if (confirm(question.textContent)) Gemini.run(element);
        });
    });

    // Lists sent as JSON: filled in before site.js posts the form (capture runs first)
    document.addEventListener('submit', function (event) {
        var form = event.target, data = [];
        if (form.hasAttribute('data-screens')) {
            each(form, 'table[data-screen]', function (table) {
                sorted(Array.prototype.slice.call(table.querySelectorAll('tr[data-field]'))).forEach(function (row) {
                    if (!row.querySelector('.on-screen').checked) return;
                    data.push({ Id: row.getAttribute('data-field'), Type: row.getAttribute('data-type'),
                        Required: row.querySelector('.required').checked, ProjectGroups: row.getAttribute('data-groups') || '' });
                });
            });
            form.elements.data.value = JSON.stringify(data);
        } else if (form.hasAttribute('data-workflow')) {
            each(form, 'tr[data-status]', function (row) {
                var targets = Array.prototype.filter.call(row.querySelectorAll('.transition'), function (c) { return c.checked; }).map(function (c) { return c.value; });
                var groups = selected(row.querySelector('.groups')).join(',');
                data.push({ id: row.getAttribute('data-status'), top: row.getAttribute('data-top'), left: row.getAttribute('data-left'),
                    transitions: targets.join('|'), groups: targets.map(function () { return groups; }).join('|') });
            });
            form.elements.data.value = JSON.stringify(data);
        } else if (form.hasAttribute('data-menus')) {
            sorted(Array.prototype.slice.call(form.querySelectorAll('tr[data-menu]'))).forEach(function (row) {
                if (!row.querySelector('.shown').checked) return;
                data.push({ Id: row.getAttribute('data-menu'), ProjectGroups: selected(row.querySelector('.groups')).join('|'),
                    SeperateAfter: row.querySelector('.separate').checked });
            });
            form.elements.data.value = JSON.stringify(data);
        } else if (form.hasAttribute('data-rules')) {
            var actions = [];
            each(form, '.rule-rows .rule-row', function (row) {
                var value = row.querySelector('.rule-value-cell select, .rule-value-cell input');
                if (!row.querySelector('.rule-field').value) return;
                data.push({ Field: row.querySelector('.rule-field').value, Operator: row.querySelector('.rule-operator').value,
                    Value: value ? (value.multiple ? selected(value).join(',') : value.value) : '' });
            });
            each(form, '.action-rows .action-row', function (row) {
                var type = row.querySelector('.action-type').value;
                if (!type) return;
                var parameters = Array.prototype.map.call(row.querySelectorAll('.action-params input, .action-params select'), function (p) { return p.value; });
                actions.push({ Type: type, Parameters: parameters });
            });
            form.elements.Rules.value = JSON.stringify(data);
            form.elements.Actions.value = JSON.stringify(actions);
        }
    }, true);

    function fill(target, url) {
        Gemini.get(url, function (response) { target.innerHTML = Gemini.pick(response, 'Message'); });
    }

    document.addEventListener('change', function (event) {
        var target = event.target, form = target.form;
        if (target.name === 'language' && !form && page.contains(target)) { // the Taxonomy page's chooser (the Translations one sits in its form)
            Admin.state.language = target.value;
            taxonomy();
        } else if (target.name === 'ReferenceId' && form && form.hasAttribute('data-editor')) {
            // Screens or workflow taken from another type: the editor shows that type's
            Gemini.get(form.getAttribute('data-editor') + '&ReferenceId=' + encodeURIComponent(target.value), function (response) {
                Gemini.put('#site-popup', Gemini.pick(response, 'Message'));
            });
        } else if (target.classList.contains('rule-field')) {
            fill(target.closest('tr').querySelector('.rule-value-cell'), 'configure/RulesSLA/Rules/editor?t=fv&rule-field=' + encodeURIComponent(target.value));
        } else if (target.classList.contains('action-type')) {
            fill(target.closest('tr').querySelector('.action-params'), 'configure/RulesSLA/Rules/editor?t=av&action-type=' + encodeURIComponent(target.value));
        } else if (target.classList.contains('action-field')) {
            fill(target.parentNode.querySelector('.action-field-value'), 'configure/RulesSLA/Rules/editor?t=afv&action-field=' + encodeURIComponent(target.value));
        }
    });

    // Rule editor rows: add a condition or an action from the form's <template>, remove a row
    document.addEventListener('click', function (event) {
        var button = event.target.closest && event.target.closest('[data-add-row], [data-remove-row]');
        if (!button) return;
        if (button.hasAttribute('data-remove-row')) { button.closest('tr').remove(); return; }
        var kind = button.getAttribute('data-add-row'), form = button.form;
        form.querySelector('.' + kind + '-rows').insertAdjacentHTML('beforeend', form.querySelector('.' + kind + '-template').innerHTML);
    });
})();

// Issue 24: the System, Apps and Help desk (Breeze) tabs' pages and editors (Views/Admin/Menu/{System,Apps,Breeze}).
(function () {
    var configure = document.getElementById('configure');
    if (!configure) return;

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
    // Help desk SMTP server and mailbox: the form keeps the id the save answers, so a second save changes the same one
    Gemini.then.savedId = function (response, form) {
        if (response.Result.Id) form.elements.id.value = response.Result.Id;
    };

    document.addEventListener('click', function (event) {
        var target = event.target;
        // Editors' "Close": shows the page again with what was saved
        if (target.closest('[data-page]')) { Gemini.then.page(); return; }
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
