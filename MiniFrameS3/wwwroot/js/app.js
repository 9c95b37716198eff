// Functions the pages call through IJSRuntime.

// Marks the top bar of the page while the page is scrolled.
function OnScrollEvent() {
    if (window.miniFrameScrollListener) {
        window.miniFrameScrollListener();
        return;
    }

    window.miniFrameScrollListener = function () {
        document.querySelectorAll('.top-navbar').forEach(function (navbar) {
            navbar.classList.toggle('top-navbar-scrolled', window.scrollY > 0);
        });
    };
    window.addEventListener('scroll', window.miniFrameScrollListener);
    window.miniFrameScrollListener();
}

// Selects the whole text of an input, so that typing replaces it.
function selectAll(elementId) {
    var element = document.getElementById(elementId);
    if (element) {
        element.select();
    }
}
