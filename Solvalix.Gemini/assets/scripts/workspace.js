// Workspaces (issue 19): the user's workspace list in the layout (Shared/AppNavCards), the actions of
// AjaxAppNav ({container}/action/*) and the workspace's panes (metrics, people, notifications, chat, reports).
(function () {
    function cards() { return document.querySelector('.workspace-cards'); }
    function container() { var list = cards(); return list ? list.getAttribute('data-container') : 'project/0'; }
    function pane() { return document.getElementById('workspace-pane'); }
    // BaseController.JsonSuccess(data) answers { Result: { data } }.
    function data(response) { return response.Result && response.Result.data !== undefined ? response.Result.data : response.Result; }

    // The list's markup as AjaxAppNav answers it (Result.markup).
    function showList(markup) {
        var nav = document.getElementById('workspaces');
        if (nav && markup) nav.innerHTML = markup;
    }

    function refreshList(text) {
        Gemini.post(container() + '/action/fetch', {}, function (response) {
            showList(response.Result.markup);
            if (text) Gemini.message(text);
        });
    }

    // add, update and duplicate read the card as JSON from the request's body.
    function postJson(url, card, done) {
        var request = new XMLHttpRequest();
        request.open('POST', Gemini.root + url);
        request.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
        request.setRequestHeader('Content-Type', 'application/json');
        request.onload = function () {
            var response;
            try { response = JSON.parse(request.responseText); } catch (e) { response = { Success: false, Message: request.statusText }; }
            if (!response.Success) { Gemini.message(response.Message || 'The request was refused.'); return; }
            Gemini.message('');
            done(response);
        };
        request.send(JSON.stringify(card));
    }

    // A schedule as "minute hour day-of-month month day-of-week" becomes the Quartz expression the timer runs.
    function toQuartz(cron) {
        var parts = (cron || '').trim().split(/\s+/);
        if (parts.length !== 5) return (cron || '').trim();
        if (parts[4] === '*' || parts[4] === '?') parts[4] = '?'; else parts[2] = '?';
        return '0 ' + parts.join(' ');
    }

    // New workspace: the filter of the page (hidden field of Workspace/New) with a title, key and menu.
    function addWorkspace(form) {
        var menus = Array.prototype.map.call(form.querySelectorAll('input[name=menu]:checked'), function (box) { return { PageType: box.value }; });
        Array.prototype.forEach.call(form.querySelectorAll('input[name=app]:checked'), function (box) {
            var app = box.value.split('|');
            menus.push({ PageType: 'Custom', AppId: app[0], ControlId: app[1] });
        });
        var filter = form.elements.Filter.value;
        var card = {
            CardType: 'Workspace', Url: 'items', Title: form.elements.Title.value, Key: form.elements.Key.value,
            UserId: parseInt(form.elements.UserId.value, 10), ProjectId: form.elements.ProjectId.value ? parseInt(form.elements.ProjectId.value, 10) : null,
            Filter: JSON.parse(filter), Options: { Workspace: filter },
            CardData: { Menu: { Menus: menus }, Taxonomy: form.elements.Taxonomy ? form.elements.Taxonomy.value : '' }
        };
        postJson(container() + '/action/add', card, function (response) {
            Gemini.closePopup();
            showList(response.Result.markup);
            location.href = Gemini.root + 'workspace/' + response.Result.card.Id + '/items';
        });
    }

    function saveWorkspace(form) {
        var data = new FormData(form);
        data.set('EmailInterval', toQuartz(data.get('EmailInterval')));
        Gemini.post(form.getAttribute('action'), data, function (response) { refreshList(response.Message || 'Saved'); });
    }

    function duplicate() {
        var id = cards().getAttribute('data-card');
        Gemini.post(container() + '/action/fetch', {}, function (response) {
            var card = response.Result.cards.filter(function (c) { return String(c.Id) === id; })[0];
            if (!card) return;
            postJson(container() + '/action/duplicate', card, function (answer) {
                showList(answer.Result.markup);
                Gemini.message('Made ' + answer.Result.card.Title);
            });
        });
    }

    // Keeps the items filter last run in this workspace (Shared/AppNavCards' #workspace-filter) as the card's filter.
    function saveFilter() {
        var id = cards().getAttribute('data-card');
        var filter = document.getElementById('workspace-filter').value;
        Gemini.post(container() + '/action/fetch', {}, function (response) {
            var card = response.Result.cards.filter(function (c) { return String(c.Id) === id; })[0];
            if (!card) return;
            card.Filter = JSON.parse(filter);
            if (card.Options && card.Options.Workspace !== undefined) card.Options.Workspace = filter;
            postJson(container() + '/action/update', card, function (answer) {
                showList(answer.Result.markup);
                Gemini.message(answer.Result.saved);
            });
        });
    }

    // Adds the users action/finduser answers to the list box the input names.
    function findUser(input) {
        var list = input.form.elements[input.getAttribute('data-finduser')];
        if (!list || input.value.length < 2) return;
        Gemini.get(container() + '/action/finduser?term=' + encodeURIComponent(input.value), function (response) {
            (data(response) || []).forEach(function (user) {
                if (list.querySelector('option[value="' + user.ItemId + '"]')) return;
                var option = document.createElement('option');
                option.value = user.ItemId;
                option.textContent = user.ItemText || user.ItemLabel;
                list.appendChild(option);
            });
        });
    }

    function sortUp(item) {
        var previous = item.previousElementSibling;
        if (!previous) return;
        item.parentNode.insertBefore(item, previous);
        var sequence = Array.prototype.map.call(item.parentNode.children, function (li) { return li.getAttribute('data-card'); }).join('|');
        Gemini.post(container() + '/action/sort', { sequence: sequence }, function (response) { Gemini.message(response.Result.saved); });
    }

    // follow / clear / e-mail the checked items of the workspace (changed items, the ids typed in, the items list's checked rows).
    function itemsAction(form, action) {
        var data = new FormData(form);
        (data.get('ChangedItems-more') || '').split(/[\s,|]+/).forEach(function (id) { if (id) data.append('ChangedItems', id); });
        Array.prototype.forEach.call(document.querySelectorAll('input.item-select:checked'), function (box) { data.append('ChangedItems', box.value); });
        data.delete('ChangedItems-more');
        Gemini.post(form.getAttribute('data-container') + '/action/' + action, data, function (response) {
            Gemini.message(response.Message || 'Done');
            if (action === 'clearitems') Gemini.put('#workspace-updates', response.Result.updates);
        });
    }

    function list(title, items) {
        var html = '<h3>' + title + '</h3><ul>';
        items.forEach(function (item) {
            var label = document.createElement('span');
            label.textContent = item.Label;
            html += '<li>' + (item.Url ? '<a href="' + Gemini.root + item.Url + '">' + label.innerHTML + '</a>' : label.innerHTML) + '</li>';
        });
        return html + '</ul>';
    }

    function showChat(from, day) {
        Gemini.post(container() + '/chat', { from: from || '', day: day || 0 }, function (response) {
            Gemini.put(pane(), data(response).Toolbar + data(response).Content);
        });
    }

    // The open pane is kept with the card (action/updatestate; the metrics pane also action/updatedashboardstate).
    function keepPane(name) {
        Gemini.post(container() + '/action/updatestate', { alwaysShow: !!name, activeView: name || '' });
        Gemini.post(container() + '/action/updatedashboardstate', { show: name === 'metrics' });
    }

    // The items page's filter form when there is one (Items/Items), else the workspace's projects.
    function paneFilter() {
        var form = document.getElementById('items-filter');
        return form ? new URLSearchParams(new FormData(form)).toString() : cards().getAttribute('data-filter') || '';
    }

    function showPane(name, restoring) {
        var filter = paneFilter();
        var base = container() + '/';
        if (name === 'close') { Gemini.put(pane(), ''); keepPane(''); return; }
        if (!restoring) keepPane(name);
        if (name === 'metrics') {
            Gemini.post(base + 'metrics', { filter: filter }, function (response) {
                Gemini.put(pane(), data(response).toolbarContent + data(response).metricsContent);
            });
        } else if (name === 'people') {
            Gemini.post(base + 'people', { filter: filter }, function (response) { Gemini.put(pane(), data(response).html); });
        } else if (name === 'notifications') {
            Gemini.post(base + 'notifications', { mode: 'last-item' }, function (last) {
                Gemini.post(base + 'notifications', { mode: '' }, function (response) {
                    var model = data(response);
                    Gemini.put(pane(), '<h3>Last item</h3>' + data(last).Html + list(model.RecentTitle, model.RecentItems) + list(model.PinnedTitle, model.PinnedItems));
                });
            });
        } else if (name === 'chat') {
            showChat('', 0);
        } else if (name === 'reports') {
            Gemini.post(base + 'reports', { filter: filter }, function (response) {
                var html = list('Reports', (data(response).Reports || []).map(function (r) { return { Label: r.Name + ' (' + r.Template + ')' }; }));
                if (cards().hasAttribute('data-admin')) {
                    html += '<form id="workspace-report-upload"><input type="file" name="file" accept=".xlsx,.xls,.xlsm" required /> <button type="submit">Upload</button></form>';
                }
                Gemini.put(pane(), html);
            });
        }
    }

    document.addEventListener('click', function (event) {
        var target = event.target.closest ? event.target : null;
        if (!target || !target.closest('.workspace-cards, .workspace-form, #workspace-pane')) return;
        var action = target.closest('[data-workspace]');
        var paneLink = target.closest('[data-pane]');
        var items = target.closest('[data-items]');
        var day = target.closest('[data-chat-day]');
        if (action) {
            event.preventDefault();
            var name = action.getAttribute('data-workspace');
            var li = action.closest('li[data-card]');
            if (name === 'up') sortUp(li);
            else if (name === 'default') Gemini.post(container() + '/action/default', { cardId: li.getAttribute('data-card') }, function () { refreshList('Default workspace set'); });
            else if (name === 'duplicate') duplicate();
            else if (name === 'update') saveFilter();
            else if (name === 'clearcount') Gemini.post(container() + '/action/clearcount', { cardId: li.getAttribute('data-card') }, function () { refreshList(); });
            else if (name === 'sendreport') {
                var form = action.form;
                Gemini.post(form.getAttribute('data-container') + '/action/sendreport', new FormData(form), function (response) { Gemini.message(response.Message); });
            }
        } else if (paneLink) {
            event.preventDefault();
            showPane(paneLink.getAttribute('data-pane'));
        } else if (items) {
            itemsAction(items.form, items.getAttribute('data-items'));
        } else if (day) {
            var from = new Date(day.closest('[data-from]').getAttribute('data-from'));
            from.setDate(from.getDate() + parseInt(day.getAttribute('data-chat-day'), 10));
            showChat(from.toISOString().substring(0, 10), 0);
        }
    });

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (form.id === 'workspace-new') { event.preventDefault(); addWorkspace(form); }
        else if (form.id === 'workspace-edit') { event.preventDefault(); saveWorkspace(form); }
        else if (form.id === 'workspace-chat-add') {
            event.preventDefault();
            Gemini.post(container() + '/chat/add', { text: form.elements.text.value, from: form.closest('[data-from]').getAttribute('data-from') }, function (response) {
                Gemini.put('#workspace-chats', data(response).Chats || '');
                form.reset();
            });
        } else if (form.id === 'workspace-report-upload') {
            event.preventDefault();
            Gemini.post(container() + '/reports/upload', new FormData(form), function () { showPane('reports'); });
        }
    });

    document.addEventListener('input', function (event) {
        if (event.target.hasAttribute && event.target.hasAttribute('data-finduser')) findUser(event.target);
    });

    // The pane the card keeps open shows again.
    var active = pane() ? pane().getAttribute('data-active') : '';
    if (active) showPane(active, true);

    // After the workspace is deleted it is gone from the list; the user goes to the dashboard.
    Gemini.then.workspaceDeleted = function (response) {
        showList(response.Result.markup);
        location.href = Gemini.root + 'dashboard';
    };
})();
