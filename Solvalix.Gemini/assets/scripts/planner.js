// Board, timeline, calendar and burndown pages (Planner, Activity, Progress). Each part starts only when its page is shown.

// Board (Planner.Planner): the cells come from board/update as HTML; the other board/* actions answer the HTML of the
// cells they change (several separated by tabs), which replace the cells of the same id.
(function () {
    var page = document.getElementById('planner');
    if (!page) return;
    var base = page.getAttribute('data-url');
    var board = document.getElementById('planner-board');
    var form = document.getElementById('planner-options');

    function view() { return form.elements.SaveViewSelected.value; }

    function size(data) {
        data.height = board.clientHeight || window.innerHeight;
        data.width = board.clientWidth || window.innerWidth;
        data.viewId = view();
        return data;
    }

    function changes() {
        var model = {};
        Array.prototype.forEach.call(form.elements, function (field) {
            if (field.name) model[field.name] = field.value;
        });
        return JSON.stringify(model);
    }

    // Puts the cells of an answer in place of the cells with the same id.
    function replaceCells(html) {
        html = html.trim();
        if (html === 'error' || html.indexOf('ERROR-PLANNER') === 0) {
            Gemini.message(html === 'error' ? 'The card could not be moved.' : html);
            return;
        }
        html.split('\t').forEach(function (part) {
            var holder = document.createElement('div');
            holder.innerHTML = part;
            var cell = holder.firstElementChild;
            var old = cell && cell.id ? document.getElementById(cell.id) : null;
            if (old) old.parentNode.replaceChild(cell, old);
        });
    }

    function cellOf(element) {
        var cell = element.closest('ul.swimlane');
        return cell ? parseInt(cell.id.replace('cell_', ''), 10) : -1;
    }

    function load() {
        Gemini.post(base + 'board/update', size({ changes: changes() }), function (response) {
            board.innerHTML = Gemini.pick(response);
            Gemini.post(base + 'board/options', { changes: changes() }, function (options) {
                form.innerHTML = Gemini.pick(options);
            });
        });
    }

    form.addEventListener('submit', function (event) {
        event.preventDefault();
        load();
    });

    board.addEventListener('click', function (event) {
        var target = event.target;
        var cell = cellOf(target);
        if (target.closest('.add-to-swimlane')) {
            // What a card made here gets (board/celldetails), then its title
            Gemini.post(base + 'board/celldetails', { changes: changes(), cellId: cell, issueId: 0, filter: '' }, function (response) {
                // The answer is the plain object { ProjectName: project id, axis property: value, ... }
                var details = response.Result !== undefined ? response.Result : response;
                var text = Object.keys(details).map(function (key) { return key + ': ' + details[key]; }).join(', ');
                var title = prompt('Title of the new card (' + text + ')');
                if (!title) return;
                Gemini.post(base + 'board/add', size({ cell: cell, title: title, index: 0 }), function (answer) {
                    replaceCells(Gemini.pick(answer));
                });
            });
        } else if (target.closest('.card-delete')) {
            var card = target.closest('[data-id]');
            if (!confirm('Delete this item?')) return;
            Gemini.post(base + 'board/delete', size({ issueId: card.getAttribute('data-id') }), function (response) {
                replaceCells(Gemini.pick(response));
            });
        } else if (target.closest('.paging-up, .paging-down')) {
            // pageUp counts pages up: true goes on to the next page (the down arrow, "Next")
            Gemini.post(base + 'board/pagecell', size({ cell: cell, pageUp: !!target.closest('.paging-down') }), function (response) {
                replaceCells(Gemini.pick(response));
            });
        } else if (target.closest('.plan-header')) {
            Gemini.post(base + 'board/refresh', size({ cell: cell }), function (response) {
                replaceCells(Gemini.pick(response));
            });
        }
    });

    // Dragging a card to a cell: board/resequence moves it (another cell changes the item's values); Ctrl copies.
    var dragged = null;
    board.addEventListener('dragstart', function (event) {
        dragged = event.target.closest ? event.target.closest('[data-id]') : null;
        if (dragged) event.dataTransfer.setData('text/plain', dragged.getAttribute('data-id'));
    });
    board.addEventListener('dragover', function (event) {
        if (dragged && event.target.closest('ul.swimlane')) event.preventDefault();
    });
    board.addEventListener('drop', function (event) {
        var lane = event.target.closest('ul.swimlane');
        if (!dragged || !lane) return;
        event.preventDefault();
        var cards = Array.prototype.filter.call(lane.children, function (li) { return !li.classList.contains('paging'); });
        var over = event.target.closest('li');
        var index = over && cards.indexOf(over) >= 0 ? cards.indexOf(over) : cards.length;
        var data = size({ id: dragged.getAttribute('data-id'), oldCellId: cellOf(dragged), newCellId: cellOf(lane), index: index,
            clone: event.ctrlKey, shift: event.shiftKey });
        dragged = null;
        Gemini.post(base + 'board/resequence', data, function (response) {
            replaceCells(Gemini.pick(response));
        });
    });

    load();
})();

// Timeline (Activity.Timeline): another date range comes from timeline/fetch (Result.data.results).
(function () {
    var page = document.getElementById('timeline-page');
    if (!page) return;
    var form = document.getElementById('timeline-filter');

    form.addEventListener('submit', function (event) {
        event.preventDefault();
        var filter = new URLSearchParams(new FormData(form)).toString();
        Gemini.post(page.getAttribute('data-url') + 'timeline/fetch', { filter: filter }, function (response) {
            var result = response.Result && response.Result.data ? response.Result.data : response.Result;
            Gemini.put('#timeline', result.results);
        });
    });
})();

// Calendar (Activity.Calendar): a month of days with the items on their start (calendar/StartDate) and due dates
// (calendar/DueDate), or the Gantt chart of the month (calendar/Gantt). Times are seconds since 1970 of the server's dates,
// read here as UTC. Dropping an item on another day saves it (calendar/DropSave; the last day of a Gantt bar: ResizeSave).
(function () {
    var page = document.getElementById('calendar-page');
    if (!page) return;
    var base = page.getAttribute('data-url');
    var form = document.getElementById('calendar-options');
    var calendar = document.getElementById('calendar');
    var today = new Date();
    var year = today.getFullYear(), month = today.getMonth();
    var DAY = 86400;

    function day(seconds) { return Math.floor(seconds / DAY); }

    function options() {
        return JSON.stringify({ Year: year, Month: month + 1, Day: 1, CurrentView: form.elements.CurrentView.value,
            ShowStart: form.elements.ShowStart.checked, ShowDue: form.elements.ShowDue.checked, ShowDuration: true,
            ColorMode: form.elements.ColorMode.value });
    }

    // Asks the actions in turn and gives all their items to done.
    function fetch(actions, done, items) {
        items = items || [];
        if (!actions.length) { done(items); return; }
        var data = { start: Date.UTC(year, month, 1) / 1000, end: Date.UTC(year, month + 1, 1) / 1000, options: options(),
            filterForm: page.getAttribute('data-filter') };
        Gemini.post(base + 'calendar/' + actions[0], data, function (response) {
            fetch(actions.slice(1), done, items.concat(response.Result.items || []));
        });
    }

    function link(item) {
        var a = document.createElement('a');
        a.href = item.Url;
        a.textContent = item.Title;
        a.title = item.Description || '';
        return a;
    }

    function itemElement(item, tag) {
        var element = document.createElement(tag || 'div');
        element.className = 'calendar-item ' + (item.ClassName || '');
        element.setAttribute('data-id', item.Id);
        if (item.Editable && item.Draggable && !tag) element.draggable = true;
        element.appendChild(link(item));
        element.appendChild(document.createTextNode(' ' + (item.Description || '')));
        return element;
    }

    function month_(items) {
        var first = day(Date.UTC(year, month, 1) / 1000), last = day(Date.UTC(year, month + 1, 1) / 1000);
        var table = document.createElement('table');
        table.className = 'list calendar-month';
        table.innerHTML = '<tr><th>Mon</th><th>Tue</th><th>Wed</th><th>Thu</th><th>Fri</th><th>Sat</th><th>Sun</th></tr>';
        var row = table.insertRow();
        var weekday = (new Date(Date.UTC(year, month, 1)).getUTCDay() + 6) % 7;
        for (var i = 0; i < weekday; i++) row.insertCell();
        for (var d = first; d < last; d++) {
            if (row.cells.length === 7) row = table.insertRow();
            var cell = row.insertCell();
            cell.setAttribute('data-day', d);
            cell.innerHTML = '<div class="day">' + new Date(d * DAY * 1000).getUTCDate() + '</div>';
            items.filter(function (item) { return day(item.Start) === d; }).forEach(function (item) {
                var element = itemElement(item);
                element.setAttribute('data-day', d);
                cell.appendChild(element);
            });
        }
        calendar.innerHTML = '';
        calendar.appendChild(table);
    }

    function gantt(items) {
        var first = day(Date.UTC(year, month, 1) / 1000), last = day(Date.UTC(year, month + 1, 1) / 1000);
        var table = document.createElement('table');
        table.className = 'list calendar-gantt';
        var head = table.insertRow();
        head.innerHTML = '<th>Item</th><th>Start</th><th>Due</th>';
        for (var d = first; d < last; d++) head.insertCell().textContent = new Date(d * DAY * 1000).getUTCDate();
        items.forEach(function (item) {
            var start = item.Start ? day(item.Start) : day(item.End), end = item.End ? day(item.End) : start;
            var row = table.insertRow();
            row.insertCell().appendChild(itemElement(item, 'span'));
            row.insertCell().textContent = item.Start ? new Date(item.Start * 1000).toISOString().substring(0, 10) : '';
            row.insertCell().textContent = item.End ? new Date(item.End * 1000).toISOString().substring(0, 10) : '';
            for (var d = first; d < last; d++) {
                var cell = row.insertCell();
                cell.setAttribute('data-day', d);
                if (d >= start && d <= end) {
                    cell.className = 'bar ' + (item.ClassName || '') + (d === end ? ' bar-end' : '');
                    cell.setAttribute('data-id', item.Id);
                    cell.setAttribute('data-day', d);
                    cell.draggable = !!item.Editable;
                    cell.title = item.Title;
                }
            }
        });
        calendar.innerHTML = '';
        calendar.appendChild(table);
    }

    function show() {
        document.getElementById('calendar-month').textContent = new Date(Date.UTC(year, month, 1)).toISOString().substring(0, 7);
        if (form.elements.CurrentView.value === 'gantt') {
            fetch(['Gantt'], gantt);
        } else {
            var actions = [];
            if (form.elements.ShowStart.checked) actions.push('StartDate');
            if (form.elements.ShowDue.checked) actions.push('DueDate');
            fetch(actions, month_);
        }
    }

    form.addEventListener('change', show);
    form.addEventListener('click', function (event) {
        var move = event.target.getAttribute('data-month');
        if (!move) return;
        month += parseInt(move, 10);
        if (month < 0) { month = 11; year--; }
        if (month > 11) { month = 0; year++; }
        show();
    });

    var dragged = null;
    calendar.addEventListener('dragstart', function (event) {
        dragged = event.target.closest ? event.target.closest('[data-id]') : null;
        if (dragged) event.dataTransfer.setData('text/plain', dragged.getAttribute('data-id'));
    });
    calendar.addEventListener('dragover', function (event) {
        if (dragged && event.target.closest('td[data-day]')) event.preventDefault();
    });
    calendar.addEventListener('drop', function (event) {
        var target = event.target.closest('td[data-day]');
        if (!dragged || !target) return;
        event.preventDefault();
        var offset = parseInt(target.getAttribute('data-day'), 10) - parseInt(dragged.getAttribute('data-day'), 10);
        var action = dragged.classList.contains('bar-end') ? 'ResizeSave' : 'DropSave';
        var id = dragged.getAttribute('data-id');
        dragged = null;
        if (offset === 0) return;
        Gemini.post(base + 'calendar/' + action, { issueId: id, daysOffset: offset, minutesOffset: 0 }, show);
    });

    show();
})();

// Burndown (Progress.Burndown): another version, days, count or statuses counted as closed come from
// progress/burndown/filter (filterForm: the item filter; progressFilter: days, itemhour, TreatStatusesAsClosed).
(function () {
    var page = document.getElementById('burndown-page');
    if (!page) return;
    var form = document.getElementById('burndown-filter');

    form.addEventListener('submit', function (event) {
        event.preventDefault();
        var fields = form.elements;
        var filter = new URLSearchParams({ ProjectId: page.getAttribute('data-project'), Versions: fields.Versions.value });
        var closed = Array.prototype.filter.call(form.querySelectorAll('[name=TreatStatusesAsClosed]'), function (box) { return box.checked; })
            .map(function (box) { return box.value; });
        var progress = new URLSearchParams({ days: fields.days.value, itemhour: fields.itemhour.value, TreatStatusesAsClosed: closed.join(',') });
        Gemini.post(page.getAttribute('data-url') + 'progress/burndown/filter', { filterForm: filter.toString(), progressFilter: progress.toString() },
            function (response) {
                var result = response.Result && response.Result.data ? response.Result.data : response.Result;
                Gemini.put('#burndown', result.html);
            });
    });
})();
