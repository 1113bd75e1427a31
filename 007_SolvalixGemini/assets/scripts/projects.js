// Projects (Projects, AjaxProjects): the new-project wizard and the project settings, opened in the popup from the
// dashboard; their controls use the data-ajax attributes of site.js, these lines do the rest.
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
