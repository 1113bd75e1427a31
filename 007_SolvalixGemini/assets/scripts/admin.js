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
