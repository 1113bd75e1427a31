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
