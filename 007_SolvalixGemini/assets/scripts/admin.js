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

    // data-ask="url": the server words the question (deletemessage); when confirmed, the element's request runs
    document.addEventListener('click', function (event) {
        var element = event.target.closest && event.target.closest('[data-ask]');
        if (!element) return;
        event.preventDefault();
        Gemini.get(element.getAttribute('data-ask'), function (response) {
            var question = Gemini.pick(response).replace(/<br\s*\/?>/gi, '\n');
            if (confirm(question)) Gemini.run(element);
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
        if (target.name === 'language' && page.contains(target)) {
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
