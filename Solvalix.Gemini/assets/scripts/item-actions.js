// The item page's actions (issue 17): comments, files, time, links and hierarchy, watchers, pins, votes,
// source-control files, copy. The controls sit in the Item/Issue* partials, which name their own addresses
// (project/{id}/item/...?issueid=...); links and forms marked data-ajax go through site.js and name what follows
// with data-then (the functions below); forms and links marked data-item-get are sent as GET with their fields.
(function () {
    // The parts an action answers ({ Key, Value } pairs: Result, Result.data.Result or Result.data.Items), each
    // put into the element marked data-part="Key" (replaced whole when it is marked data-replace).
    var aliases = { ProgressPane: 'Progress' };

    function parts(response) {
        var result = response.Result, data = result && result.data;
        if (Array.isArray(result)) return result;
        if (data && Array.isArray(data.Result)) return data.Result;
        if (data && Array.isArray(data.Items)) return data.Items;
        return [];
    }

    function putParts(response) {
        parts(response).forEach(function (part) {
            var element = document.querySelector('[data-part="' + part.Key + '"]') ||
                (aliases[part.Key] && document.querySelector('[data-part="' + aliases[part.Key] + '"]'));
            if (!element) return;
            if (element.hasAttribute('data-replace')) element.outerHTML = part.Value;
            else element.innerHTML = part.Value;
        });
    }

    function data(response) { return (response.Result || {}).data; }

    Gemini.then.itemParts = putParts;

    // A deleted comment or file: its element goes (the answer does not carry the list again).
    Gemini.then.itemDrop = function (response, element) {
        var gone = element.closest(element.getAttribute('data-drop'));
        if (gone) gone.remove();
    };

    Gemini.then.itemCommentSaved = function (response, form) {
        if (form.closest('#site-popup')) Gemini.closePopup();
    };

    Gemini.then.itemPinned = function (response, link) {
        var pinned = link.getAttribute('data-pinned') !== 'true';
        link.setAttribute('data-pinned', pinned ? 'true' : 'false');
        link.textContent = pinned ? 'Unpin' : 'Pin';
        Gemini.message((data(response) || {}).Result);
    };

    // A vote answers with the side pane (its Votes count).
    Gemini.then.itemVoted = function (response, link) {
        var voted = link.getAttribute('data-voted') !== 'true';
        link.setAttribute('data-voted', voted ? 'true' : 'false');
        link.textContent = voted ? 'Take back my vote' : 'Vote';
        var pane = document.querySelector('[data-part="AttributePane"]');
        if (pane) pane.innerHTML = (data(response) || {}).Result || '';
    };

    Gemini.then.itemCopied = function (response) {
        var url = (data(response) || {}).Url;
        Gemini.closePopup();
        if (url) location.href = url;
    };

    // A deleted item: on to the item list the answer names.
    Gemini.then.itemDeleted = function (response) {
        location.href = (data(response) || {}).Url;
    };

    // GET with the form's fields (or the link's address), then the parts.
    function getParts(element) {
        var question = element.getAttribute('data-confirm');
        if (question && !confirm(question)) return;
        var url = element.getAttribute(element.tagName === 'FORM' ? 'action' : 'href');
        if (element.tagName === 'FORM') url += (url.indexOf('?') < 0 ? '?' : '&') + new URLSearchParams(new FormData(element)).toString();
        Gemini.get(url, putParts);
    }

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (form.hasAttribute('data-item-get')) {
            event.preventDefault();
            getParts(form);
        } else if (form.hasAttribute('data-watcher-add')) {
            // A user chosen from the list becomes a watcher: item/addwatcher/{issueid}/{userid}.
            event.preventDefault();
            if (form.elements.userid.value) Gemini.get(form.getAttribute('data-watcher-add') + form.elements.userid.value, putParts);
        }
    });

    document.addEventListener('click', function (event) {
        var link = event.target.closest('a[data-item-get]');
        if (link) {
            event.preventDefault();
            getParts(link);
            return;
        }

        // Edit a comment: the editor popup, with the comment's text, posting to item/updatecomment.
        var edit = event.target.closest('[data-comment-edit]');
        if (edit) {
            var id = edit.getAttribute('data-comment-edit');
            var body = edit.closest('.comment').querySelector('.comment-body');
            Gemini.get(edit.getAttribute('data-url'), function (response) {
                var popup = Gemini.put('#site-popup', Gemini.pick(response, 'Popup'));
                var form = popup.querySelector('form.comment-editor');
                form.setAttribute('action', form.getAttribute('data-update') + id);
                form.elements.commentsWysiwygContent.value = body ? body.innerHTML : '';
            });
        }
    });

    // Lists that follow what is typed: items (getissuesdropdown, into the box's datalist) and users
    // (account/getusersdropdown, into the form's user list).
    document.addEventListener('input', function (event) {
        var box = event.target;
        if (box.hasAttribute('data-suggest') && box.value.length > 0) {
            Gemini.get(box.getAttribute('data-suggest') + encodeURIComponent(box.value), function (response) {
                var list = document.getElementById(box.getAttribute('list'));
                list.innerHTML = '';
                (data(response) || []).forEach(function (item) {
                    var option = document.createElement('option');
                    option.value = item.Key;
                    option.label = item.Value;
                    list.appendChild(option);
                });
            });
        } else if (box.hasAttribute('data-users')) {
            Gemini.get(box.getAttribute('data-users') + encodeURIComponent(box.value), function (response) {
                var select = box.form.elements.userid;
                select.innerHTML = '';
                (data(response) || []).forEach(function (user) { select.add(new Option(user.name, user.value)); });
            });
        }
    });

    // Canned replies: the project's templated content for comments, listed when the list is first used;
    // choosing one puts its text into the comment.
    document.addEventListener('focusin', function (event) {
        var select = event.target;
        if (!select.hasAttribute || !select.hasAttribute('data-canned') || select.hasAttribute('data-loaded')) return;
        select.setAttribute('data-loaded', '');
        Gemini.get(select.getAttribute('data-list'), function (response) {
            (data(response) || []).forEach(function (item) {
                if (item.Id > 0) select.add(new Option(item.Name, item.Id));
            });
        });
    });

    document.addEventListener('change', function (event) {
        var select = event.target;
        if (select.hasAttribute('data-canned') && select.value) {
            var issue = select.form.elements.issueId.value;
            Gemini.get(select.getAttribute('data-content') + select.value + '?issueid=' + issue, function (response) {
                select.form.elements.commentsWysiwygContent.value = Gemini.pick(response);
            });
        } else if (select.hasAttribute('data-copy-project')) {
            // Copy: another project has other types.
            Gemini.get(select.getAttribute('data-copy-project') + select.value, function (response) {
                Gemini.put('#site-popup', Gemini.pick(response, 'Popup'));
            });
        }
    });

    // On the item page: the files part (the page has no place for it, so it goes before the content parts)
    // and the copy button.
    var page = document.getElementById('item-page');
    if (!page) return;
    var container = page.getAttribute('data-container');
    var issueId = page.getAttribute('data-issue');
    var content = page.querySelector('.item-content');
    if (content && !page.querySelector('[data-part="Attachments"]')) {
        var files = document.createElement('div');
        files.setAttribute('data-part', 'Attachments');
        content.parentNode.insertBefore(files, content);
        Gemini.get(container + 'item/attachments?issueid=' + issueId, putParts);
    }
    var tools = page.querySelector('.item-tools');
    if (tools) {
        var copy = document.createElement('a');
        copy.href = container + 'item/copy/popup?issueid=' + issueId;
        copy.textContent = 'Copy';
        copy.setAttribute('data-ajax', '');
        copy.setAttribute('data-target', '#site-popup');
        copy.setAttribute('data-result', 'Popup');
        tools.appendChild(copy);

        // Move: the item's edit form with its project selector (item/edit with includeProjectsField); the
        // field stays in the form when item.js asks for it again after the project changes.
        var move = document.createElement('button');
        move.type = 'button';
        move.textContent = 'Move';
        move.addEventListener('click', function () {
            Gemini.post(container + 'item/edit?viewtype=69', { id: issueId, includeProjectsField: 'true' }, function (response) {
                var popup = Gemini.put('#site-popup', Gemini.pick(response));
                var form = popup && popup.querySelector('form');
                if (!form) return;
                var keep = document.createElement('input');
                keep.type = 'hidden';
                keep.name = 'includeProjectsField';
                keep.value = 'true';
                form.appendChild(keep);
            });
        });
        tools.appendChild(move);
    }
})();
