// Item list (Items/Items): filter, sort, page, columns, rows, bulk update and delete, import.
// The actions are the page's container's: project/{id}/items/... or workspace/{card}/items/... (AjaxItemsController).
(function () {
    var page = document.getElementById('items-page');
    if (!page) return;

    var base = page.getAttribute('data-base');
    var form = document.getElementById('items-filter');

    // The filter form as a query string (AjaxItems reads it with IssueFilterHelper.GetFilter).
    function filterForm() {
        return new URLSearchParams(new FormData(form)).toString();
    }

    function showGrid(response) {
        Gemini.put('#items-grid', Gemini.pick(response, 'Grid'));
    }

    function runFilter(then) {
        Gemini.post(base + 'items/executefilter', { filterForm: filterForm(), pageSize: document.getElementById('items-page-size').value }, function (response) {
            showGrid(response);
            if (typeof then === 'function') then();
        });
    }

    function selectedIds() {
        return Array.prototype.map.call(document.querySelectorAll('#items-grid .item-select:checked'), function (box) { return box.value; });
    }

    function rowsOf(html) {
        var body = document.createElement('tbody');
        body.innerHTML = html;
        return Array.prototype.slice.call(body.children);
    }

    form.addEventListener('submit', function (event) {
        event.preventDefault();
        runFilter();
    });

    form.addEventListener('change', function (event) {
        var target = event.target;
        if (target.name === 'ProjectId' || target.name === 'not_ProjectId') {
            // Another project: its filter boxes come back (AjaxItems.ProjectChanged), then the grid follows.
            Gemini.post(base + 'items/filteredprojectchanged', { filter: filterForm() }, function (response) {
                Gemini.put('#items-filter-editor', response.Result.Editor);
                runFilter();
            });
        } else if (target.id === 'items-add-filter') {
            if (!target.value) return;
            Gemini.post(base + 'items/newfilterbox', { field: target.value, filter: filterForm() }, function (response) {
                document.getElementById('items-filter-fields').insertAdjacentHTML('beforeend', response.Result.Editor);
                var option = target.querySelector('option[value="' + target.value + '"]');
                if (option) option.remove();
                target.value = '';
            });
        }
    });

    page.addEventListener('click', function (event) {
        var element = event.target;
        var row = element.closest('tr[data-issue]');

        if (element.hasAttribute('data-remove-filter')) {
            element.closest('fieldset').remove();
            runFilter();
        } else if (element.hasAttribute('data-sort')) {
            event.preventDefault();
            // One column at a time: ascending first, descending when it is already ascending
            // (the grid sorts "field|1" ascending and "field|0" descending).
            var descending = element.getAttribute('data-sorted') === 'asc';
            document.getElementById('items-sort').value = element.getAttribute('data-sort') + '|' + (descending ? 0 : 1);
            runFilter();
        } else if (element.hasAttribute('data-page')) {
            event.preventDefault();
            Gemini.post(base + 'items/page/' + element.getAttribute('data-page'), { filterForm: filterForm() }, showGrid);
        } else if (element.id === 'items-select-all') {
            document.querySelectorAll('#items-grid .item-select').forEach(function (box) { box.checked = element.checked; });
        } else if (element.hasAttribute('data-refresh-row') && row) {
            Gemini.get(base + 'items/refreshrow?viewType=Workspace&issueid=' + row.getAttribute('data-issue'), function (response) {
                row.replaceWith.apply(row, rowsOf(response.Result.Html));
            });
        } else if (element.hasAttribute('data-dependants') && row) {
            var id = row.getAttribute('data-issue');
            var shown = document.querySelectorAll('#items-grid tr[data-parent="' + id + '"]');
            if (shown.length) {
                shown.forEach(function (child) { child.remove(); });
                return;
            }
            Gemini.post(base + 'items/fetchdependants', { filter: filterForm(), issueid: id }, function (response) {
                var children = rowsOf(response.Result.HTML);
                children.forEach(function (child) { child.setAttribute('data-parent', id); });
                row.after.apply(row, children);
            });
        } else if (element.hasAttribute('data-sequence')) {
            var item = element.closest('li[data-issue]');
            Gemini.post(base + 'items/resequence', {
                issueId: item.getAttribute('data-issue'), afterIssueId: 0,
                newIndex: element.getAttribute('data-sequence'), oldIndex: item.getAttribute('data-index')
            }, runFilter);
        } else if (element.id === 'items-columns-button') {
            Gemini.get(base + 'items/getcolumns?viewType=Workspace', function (response) {
                Gemini.put('#items-columns', Gemini.pick(response));
            });
        } else if (element.hasAttribute('data-close-columns')) {
            Gemini.put('#items-columns', '');
        } else if (element.id === 'items-bulk-update' || element.id === 'items-bulk-delete') {
            var ids = selectedIds();
            if (!ids.length) {
                Gemini.message('Choose the items first.');
            } else if (element.id === 'items-bulk-delete') {
                if (!confirm('Delete ' + ids.length + ' item(s)?')) return;
                Gemini.post(base + 'bulk/delete', { 'items[]': ids }, runFilter);
            } else {
                Gemini.get(base + 'bulk', function (response) {
                    var popup = Gemini.put('#site-popup', Gemini.pick(response, 'Html'));
                    popup.querySelector('[name=IssueIds]').value = ids.join('|');
                });
            }
        } else if (element.id === 'items-import') {
            Gemini.get(base + 'items/importdatap/popup', function (response) {
                Gemini.put('#site-popup', Gemini.pick(response, 'Html'));
            });
        }
    });

    page.addEventListener('submit', function (event) {
        var target = event.target;
        if (target.id === 'items-columns-form') {
            event.preventDefault();
            Gemini.post(base + 'items/setcolumns', target, function () {
                Gemini.put('#items-columns', '');
                runFilter();
            });
        } else if (target.id === 'items-reorder-form') {
            event.preventDefault();
            Gemini.post(base + 'items/reordercolumns', target, function () {
                Gemini.put('#items-columns', '');
                runFilter();
            });
        }
    });

    // The bulk update and import forms are in the layout's popup.
    document.addEventListener('submit', function (event) {
        var target = event.target;
        if (target.id === 'bulk-update-form') {
            event.preventDefault();
            // Only the fields given a value are changed.
            var data = new FormData();
            new FormData(target).forEach(function (value, key) { if (value !== '') data.append(key, value); });
            Gemini.post(base + 'bulk/save', data, function () {
                Gemini.closePopup();
                runFilter();
            });
        } else if (target.hasAttribute('data-option') && target.closest('#import-wizard')) {
            event.preventDefault();
            importStep(target);
        }
    });

    // The import's steps answer { success, msg } (the next step's HTML) and the import itself
    // { success, imported, erroredCount, errored } (AjaxItems.GetImportDataFields, ImportData).
    function importStep(stepForm) {
        var option = stepForm.getAttribute('data-option');
        // The import makes an item of every row, titled or not: a column must be the title.
        var title = stepForm.getAttribute('data-title-field');
        if (title && !Array.prototype.some.call(stepForm.querySelectorAll('select[name="colums[]"]'), function (select, index) {
            var skip = stepForm.querySelector('input[name="ignore[]"][value="' + index + '"]');
            return select.value === title && !(skip && skip.checked);
        })) {
            Gemini.message('Choose the column that holds the items\' titles.');
            return;
        }
        var url = option === 'import' ? base + 'items/importdata' : base + 'items/getimportdatafields?option=' + option;
        // The import's answers carry success and msg (ImportResponses); a refusal shows msg
        Gemini.post(url, stepForm, function (response) {
            if (option === 'import') {
                Gemini.closePopup();
                runFilter(function () {
                    Gemini.message('Imported ' + response.imported + ' item(s)' + (response.erroredCount ? ', ' + response.erroredCount + ' row(s) not imported.' : '.'));
                });
            } else {
                Gemini.put('#site-popup', response.msg);
            }
        });
    }
})();
