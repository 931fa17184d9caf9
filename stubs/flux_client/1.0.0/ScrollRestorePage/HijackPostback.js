/* Flux client stand-in (see ../../README.md). AdministrationModulePage keeps the scroll position in the
   hidden field __SCROLLBARSTATE as "x,y": restore it on load, keep it current until the post back. */
(function () {
	function field() { return document.getElementById('__SCROLLBARSTATE') || document.getElementsByName('__SCROLLBARSTATE')[0]; }
	function save() {
		var f = field(), d = document.documentElement || {}, b = document.body || {};
		if (f) f.value = Math.round(window.pageXOffset || d.scrollLeft || b.scrollLeft || 0) + ',' +
			Math.round(window.pageYOffset || d.scrollTop || b.scrollTop || 0);
	}
	function on(o, e, fn) { if (o.addEventListener) o.addEventListener(e, fn, false); else o.attachEvent('on' + e, fn); }
	on(window, 'load', function () {
		var f = field(), p = f ? f.value.split(',') : [];
		if (p.length > 1 && (+p[0] || +p[1])) window.scrollTo(+p[0] || 0, +p[1] || 0);
		on(window, 'scroll', save);
		if (f && f.form) on(f.form, 'submit', save);
		save();
	});
})();
