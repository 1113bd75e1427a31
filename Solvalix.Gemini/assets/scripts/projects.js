// Projects (Projects, AjaxProjects): the new-project wizard and the project settings, opened in the popup from the
// dashboard, and the project's documents page; their controls use the data-ajax attributes of site.js, these lines do
// the rest.
(function () {
    // New project (Projects/Wizard): after the save, go to the new project's home page (Result is its address).
    Gemini.then.go = function (response) {
        location.href = Gemini.pick(response);
    };

    // Settings (Projects/_Settings): remember the part shown, to show it again after a change.
    Gemini.then.settingsPage = function (response, element) {
        var page = document.getElementById('project-settings-page');
        if (page) page.setAttribute('data-url', element.getAttribute('href'));
        Gemini.put('#project-settings-editor', '');
    };

    Gemini.then.settings = function () {
        var page = document.getElementById('project-settings-page');
        if (!page || !page.getAttribute('data-url')) return;
        Gemini.get(page.getAttribute('data-url'), function (response) {
            Gemini.put(page, Gemini.pick(response, 'View'));
        });
    };

    Gemini.then.clearEditor = function () {
        Gemini.put('#project-settings-editor', '');
    };

    document.addEventListener('click', function (event) {
        if (event.target.closest && event.target.closest('[data-clear-editor]')) Gemini.put('#project-settings-editor', '');
    });

    document.addEventListener('change', function (event) {
        var target = event.target;
        // The template chosen is the {id} of {container}/{id}/wizard/save.
        if (target.id === 'wizard-template') {
            target.form.setAttribute('action', 'project/' + target.value + '/wizard/save');
        }
        // Another project: its settings.
        if (target.id === 'settings-project') {
            Gemini.get('project/' + target.value + '/project/settings?projectId=' + target.value, function (response) {
                Gemini.put('#site-popup', Gemini.pick(response, 'View'));
            });
        }
        // Defaults of another item type, lookups of another custom field.
        if (target.id === 'defaults-type' || target.id === 'lookup-field') {
            var url = target.getAttribute('data-url') + (target.id === 'defaults-type' ? '?typeId=' : '?fieldId=') + target.value;
            Gemini.get(url, function (response) {
                var page = document.getElementById('project-settings-page');
                page.setAttribute('data-url', url);
                Gemini.put(page, Gemini.pick(response, 'View'));
            });
        }
    });
})();

// Documents (Projects/Documents): a folder's link (#id) shows its files (documents/getfoldercontents) and points the
// folder's forms at it; a file's delete button posts documents/deletedocument.
(function () {
    var page = document.getElementById('project-documents');
    if (!page) return;
    var url = page.getAttribute('data-url');

    function open() {
        var id = location.hash.slice(1);
        var link = page.querySelector('a.folder[data-id="' + id + '"]');
        document.getElementById('document-folder').hidden = !link;
        if (!link) return;
        document.getElementById('document-folder-name').textContent = link.textContent;
        page.querySelectorAll('[data-folder-id]').forEach(function (input) { input.value = id; });
        page.querySelectorAll('[data-folder-name]').forEach(function (input) { input.value = link.textContent; });
        Gemini.get(url + 'getfoldercontents?key=' + id, function (response) {
            Gemini.put('#document-files', Gemini.pick(response));
            var select = document.getElementById('document-file');
            if (!select) return;
            select.innerHTML = '';
            page.querySelectorAll('#document-files tr[data-id]').forEach(function (row) {
                select.add(new Option(row.querySelector('a.document').textContent, row.getAttribute('data-id')));
            });
        });
    }

    Gemini.then.files = function (response, form) {
        if (form.querySelector('input[type=file]')) form.reset();
        open();
    };

    page.addEventListener('click', function (event) {
        var button = event.target.closest('.document-delete');
        if (!button || !confirm(button.textContent + '?')) return;
        Gemini.post(url + 'deletedocument', { documentId: button.getAttribute('data-id') }, open);
    });

    window.addEventListener('hashchange', open);
    open();
})();
