// The item page (Item/Item): previous/next in the current filter, who else is viewing, the create/edit form,
// inline edit of one property, cascading lookups and custom field values. Addresses are relative to the
// item's container (project/{id}/), as the actions' routes want them.
(function () {
    var page = document.getElementById('item-page');
    if (!page) return;

    var container = page.getAttribute('data-container');
    var issueId = page.getAttribute('data-issue');
    var projectId = page.getAttribute('data-project');
    var viewType = 69; // ProjectTemplatePageType.ProjectViewIssue: the saves answer with the item's side pane and parts

    function url(path) { return container + path; }

    function escape(value) {
        var span = document.createElement('span');
        span.textContent = value === undefined || value === null ? '' : value;
        return span.innerHTML;
    }

    // Text answers (Content results) come back as { Success, Result: text } from Gemini.send.
    function text(response) { return Gemini.pick(response); }

    // What BaseController.JsonSuccess(data) carries: Result.data.
    function data(response) { return (response.Result || {}).data; }

    // Puts the parts an action names ({ Key, Value } pairs) into the elements marked data-part="Key".
    function putParts(items) {
        (items || []).forEach(function (item) {
            var element = page.querySelector('[data-part="' + item.Key + '"]');
            if (!element) return;
            if (element.hasAttribute('data-replace')) element.outerHTML = item.Value;
            else element.innerHTML = item.Value;
        });
    }

    // The whole item again, as the grid's split view shows it (item/grid).
    function refresh() {
        Gemini.get(url('item/grid?issueid=' + issueId), function (response) {
            Gemini.put('#item-view', text(response));
            dependencies();
        });
    }

    // Navigator: previous and next item of the current filter.
    Gemini.get(url('item/FilterNavigator?issueid=' + issueId), function (response) {
        Gemini.put('#item-navigator', text(response));
    });

    // Child items and the item's place (items/renderdependencies).
    function dependencies() {
        Gemini.get(url('items/renderdependencies?issueid=' + issueId), function (response) {
            var result = data(response) || {};
            (result.Items || []).forEach(function (item) {
                if (item.Key === 'ItemNav') Gemini.put('#item-nav', item.Value);
            });
            putParts((result.Items || []).filter(function (item) { return item.Key !== 'ItemNav'; }));
        });
    }

    // Who else is viewing: registered now and asked again every half minute; the user's own entry is left out.
    function viewing(register, on) {
        var done = function (response) {
            var result = data(response) || {};
            var panel = Gemini.put('#item-viewing', result.Html || '');
            var self = panel && panel.querySelector('[data-user="' + result.User + '"]');
            if (self) self.remove();
            if (panel && !panel.querySelector('[data-user]')) panel.innerHTML = '';
        };
        if (register) Gemini.post(url('item/viewing'), { 'IssueIds[]': issueId, viewing: on ? 'true' : 'false' }, done);
        else Gemini.get(url('item/getviewing?IssueIds[]=' + issueId), done);
    }
    viewing(true, true);
    setInterval(function () { viewing(false); }, 30000);
    window.addEventListener('pagehide', function () { viewing(true, false); });

    // What the user may do with the item: without edit rights the edit controls go.
    Gemini.get(url('projectpermissions?issueid=' + issueId), function (response) {
        if ((data(response) || {}).edit === false) {
            page.querySelectorAll('[data-item-edit]:not([data-item-edit="0"])').forEach(function (e) { e.remove(); });
            page.classList.add('read-only');
        }
    });

    // The create/edit form (item/edit, id 0 makes a new item) in the popup; posted again when a field
    // that changes the form (project, type) changes.
    function showForm(data) {
        Gemini.post(url('item/edit?viewtype=' + viewType), data, function (response) {
            Gemini.put('#site-popup', text(response));
        });
    }

    page.addEventListener('click', function (event) {
        var button = event.target.closest('[data-item-edit]');
        if (button) {
            // A new item takes the type of the item shown (GetEditFields reads Type).
            showForm({ id: button.getAttribute('data-item-edit'), Type: button.getAttribute('data-type') });
            return;
        }
        var attribute = event.target.closest('.item-attribute[data-property], .item-description[data-property], [data-property^="cf_"]');
        if (attribute && !page.classList.contains('read-only') && !event.target.closest('a')) inlineEdit(attribute.getAttribute('data-property'));
    });

    // After item/edit/save: a new item opens on its own page, an edited one is shown again.
    Gemini.then.itemSaved = function (response, form) {
        var result = response.Result || {};
        Gemini.closePopup();
        var saved = form.querySelector('[name="id"]');
        if (saved && saved.value === '0') location.href = result.url;
        else refresh();
    };

    // Inline edit of one property: inline/get gives its editor, inline/save stores it and answers with the
    // side pane (view) and the parts it changed (status).
    function inlineEdit(property) {
        Gemini.post(url('inline/get?viewtype=' + viewType), { property: property, id: issueId }, function (response) {
            var result = response.Result || {};
            Gemini.put('#site-popup',
                '<form class="inline-form" data-property="' + escape(property) + '">' +
                '<h2>' + escape(result.Id) + ': ' + escape(result.Title || property) + '</h2>' +
                '<input type="hidden" name="itemid" value="' + issueId + '" />' +
                result.View +
                '<p><button type="submit">Save</button> <button type="button" data-close>Cancel</button></p></form>');
        });
    }

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (!form.classList.contains('inline-form')) return;
        event.preventDefault();
        Gemini.post(url('inline/save?viewtype=' + viewType), form, function (response) {
            var result = response.result || response.Result || {};
            Gemini.closePopup();
            Gemini.put('#item-attributes', result.view);
            var parts = result.status || [];
            if (parts.some(function (item) { return item.Key === 'reload'; })) refresh();
            else {
                parts.forEach(function (item) {
                    if (item.Key === 'Title') {
                        var title = page.querySelector('[data-part="Title"]');
                        if (title) title.textContent = item.Value;
                    }
                });
                putParts(parts.filter(function (item) { return item.Key !== 'Title'; }));
            }
        });
    });

    // Quick add: the lines as items ({ text, children }) to items/dump/saveitemdump; a blank title makes
    // nothing and the action answers "No Items".
    document.getElementById('quick-add').addEventListener('submit', function (event) {
        event.preventDefault();
        var form = event.target, items = [];
        form.elements.lines.value.split('\n').forEach(function (line) {
            var item = { text: line.trim(), children: [] };
            if (/^\s/.test(line) && items.length) items[items.length - 1].children.push(item);
            else items.push(item);
        });
        Gemini.post(url('items/dump/saveitemdump'), { items: JSON.stringify(items) }, function () {
            form.elements.lines.value = '';
            form.querySelector('.quick-add-done').textContent = 'Added.';
        });
    });

    // Form fields (in the popup, outside the page element).
    document.addEventListener('change', function (event) {
        var field = event.target;
        var form = field.form;
        if (!form) return;

        // Project or type changed to a value that changes the form ("*": any value, else the '|' list of
        // values whose screen differs): the form again, for the values chosen so far.
        var trigger = field.getAttribute('data-trigger') || '';
        if (form.classList.contains('item-form') && (trigger === '*' || (field.value !== '' && trigger.split('|').indexOf(field.value) !== -1))) {
            showForm(form);
            return;
        }

        // Cascading lookups: the child fields get the values of the parent's choice.
        if (field.getAttribute('data-cascade') && field.name.indexOf('cf_') === 0) {
            var values = Array.prototype.filter.call(field.options, function (o) { return o.selected; }).map(function (o) { return o.value; });
            var id = form.querySelector('[name="id"]') || form.querySelector('[name="itemid"]');
            var query = 'cascade?fieldid=' + field.name.substring(3) + '&value=' + encodeURIComponent(values.join('|')) +
                '&projectId=' + projectId + '&issueId=' + (id ? id.value : issueId);
            Gemini.get(url(query), function (response) {
                (data(response) || []).forEach(function (child) {
                    var select = form.querySelector('select[name="' + child.Key + '"]');
                    if (!select) return;
                    select.innerHTML = '';
                    child.Value.forEach(function (item) {
                        select.add(new Option(item.Text, item.Value, item.Selected, item.Selected));
                    });
                    select.dispatchEvent(new Event('change', { bubbles: true }));
                });
            });
        }
    });

    // Custom fields with many values (auto-complete): typing in the box before the list asks for the
    // values that match (item/get/customfield).
    document.addEventListener('input', function (event) {
        var box = event.target;
        if (!box.hasAttribute('data-values-for')) return;
        var select = box.form && box.form.querySelector('select[name="' + box.getAttribute('data-values-for') + '"]');
        if (!select) return;
        var parent = select.getAttribute('data-parent');
        var parentField = parent && box.form.querySelector('[name="' + parent + '"]');
        var query = 'item/get/customfield?issueid=' + issueId + '&cf=' + encodeURIComponent(select.name) + '&term=' + encodeURIComponent(box.value) +
            (parentField ? '&parentValue=' + encodeURIComponent(parentField.value) : '');
        Gemini.get(url(query), function (response) {
            var chosen = Array.prototype.filter.call(select.options, function (o) { return o.selected; });
            select.innerHTML = '';
            chosen.forEach(function (o) { select.add(o); });
            (data(response) || []).forEach(function (item) {
                if (!chosen.some(function (o) { return o.value === item.ItemId; })) select.add(new Option(item.ItemText, item.ItemId));
            });
        });
    });
})();
