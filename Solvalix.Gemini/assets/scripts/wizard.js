// Onboarding wizard (AjaxWizard): its views come into the popup through the data-ajax links of site.js
// (wizard/view, wizard/start, wizard/step); these lines answer the waiting steps and the forms of the end.
(function () {
    function show(text) {
        var done = document.getElementById('wizard-done');
        if (done) done.textContent = text;
    }

    // wizard/pull?state=1 started watching for the step's event.
    Gemini.then.wizardWatching = function () {
        show('Watching. Do it, then choose Check.');
    };

    // wizard/pull with another state: Result "1" when the event happened.
    Gemini.then.wizardDone = function (response) {
        show(Gemini.pick(response) === '1' ? 'Done. Go on with Next.' : 'Not yet.');
    };

    // Feedback and contact went by e-mail.
    Gemini.then.wizardSent = function (response, form) {
        form.reset();
        Gemini.message('Sent. Thank you.');
    };

    // Pricing and start over answer with an address to go to.
    Gemini.then.wizardGo = function (response) {
        var result = response.Result && response.Result.data;
        if (result && result.url) location.href = result.url;
    };
})();
