// The client functions the surface pages call (no script library is served here): tabs, group expansion, the child
// dialogs and the wizard's validation.
(function () {
    function showTab(li) {
        var strip = li.parentNode;
        for (var i = 0; i < strip.children.length; i++) {
            var other = strip.children[i], link = other.querySelector('a'), pane = link && document.querySelector(link.getAttribute('href'));
            other.classList.toggle('active', other === li);
            if (pane) pane.style.display = other === li ? '' : 'none';
        }
    }
    // The few calls of the $('#id').modal() / $('#id a').tab('show') form the server registers.
    window.$ = window.$ || function (selector) {
        var el = document.querySelector(selector);
        return {
            modal: function () { if (el) el.style.display = 'block'; },
            tab: function () { if (el && el.parentNode) showTab(el.parentNode); }
        };
    };
    window.ExpandSurfaceGroupAccordian = function (ids) {
        (ids || '').split(',').forEach(function (id) {
            var toggle = document.getElementById(id), target = toggle && document.querySelector(toggle.getAttribute('href'));
            if (target) target.classList.add('in');
        });
    };
    window.setCurrentTab = function (index) {
        var li = document.querySelectorAll('.nav-tabs li')[index];
        if (li) showTab(li);
    };
    window.ValidateSurfaceWizardTabs = function () {
        return typeof Page_ClientValidate !== 'function' || Page_ClientValidate('');
    };
    window.formSaveClick = function (itemId, fieldId) {
        document.dispatchEvent(new CustomEvent('surfaceSaved', { detail: { itemId: itemId, fieldId: fieldId } }));
    };
    document.addEventListener('click', function (e) {
        var link = e.target.closest && e.target.closest('a[data-toggle="tab"]');
        if (link) { e.preventDefault(); showTab(link.parentNode); }
    });
    document.addEventListener('DOMContentLoaded', function () {
        document.querySelectorAll('.nav-tabs').forEach(function (strip) {
            var active = strip.querySelector('li.active') || strip.querySelector('li');
            if (active) showTab(active);
        });
        document.querySelectorAll('.surface-child-dialog').forEach(function (d) {
            if (d.querySelector('.surface')) d.style.display = 'block';
        });
    });
})();
