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
                var details = {};
                try { details = JSON.parse(Gemini.pick(response)); } catch (e) { details = response.Result || {}; }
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
            Gemini.post(base + 'board/pagecell', size({ cell: cell, pageUp: !!target.closest('.paging-up') }), function (response) {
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
