// Dashboard: choosing a project label reloads the project list (AjaxAccount.GetProjectViewForLabel).
(function () {
    var select = document.getElementById('project-label');
    var list = document.getElementById('dashboard-projects');

    if (!select || !list) return;

    select.addEventListener('change', function () {
        var request = new XMLHttpRequest();
        request.open('POST', select.getAttribute('data-url'));
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        request.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
        request.onload = function () {
            if (request.status !== 200) return;
            var response = JSON.parse(request.responseText);
            if (response.Success) list.innerHTML = response.Result.content;
        };
        request.send('labelId=' + encodeURIComponent(select.value));
    });
})();
