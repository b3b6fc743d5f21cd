// CaptureSnapshot, which the home page's Add Task calls: draws the page as it is shown into a PNG (its markup in an SVG
// foreignObject, drawn on a canvas) and sends it to the page's SaveSnapshot, which keeps it as the new task's image.
window.CaptureSnapshot = function (name) {
    var width = document.documentElement.scrollWidth, height = document.documentElement.scrollHeight;
    var svg = '<svg xmlns="http://www.w3.org/2000/svg" width="' + width + '" height="' + height + '"><foreignObject width="100%" height="100%">' +
        new XMLSerializer().serializeToString(document.documentElement) + '</foreignObject></svg>';
    var image = new Image();
    image.onload = function () {
        var canvas = document.createElement('canvas');
        canvas.width = width;
        canvas.height = height;
        var context = canvas.getContext('2d');
        context.fillStyle = '#fff';
        context.fillRect(0, 0, width, height);
        context.drawImage(image, 0, 0);
        PageMethods.set_path('/Default.aspx'); // the page is routed as /home; its methods answer at its file
        PageMethods.SaveSnapshot(canvas.toDataURL('image/png').split(',')[1]);
    };
    image.src = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(svg);
};
