/* Flux client stand-in (see ../../README.md). DateInput.cs: __PopupCalendar(img, textBoxId, CAL_JUSTDATE|CAL_WITHTIME)
   shows a month calendar in the template div #__FluxCalendarPopup (HTObject.htf.htm) and writes the chosen
   date as "dd MMM yyyy" (+ " HH:mm"), the format EmbargoSection writes and DateTime.Parse reads. */
var CAL_JUSTDATE = 0, CAL_WITHTIME = 1;
function __PopupCalendar(img, boxId, type) {
	var pop = document.getElementById('__FluxCalendarPopup'), box = document.getElementById(boxId),
		MON = ['Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec'],
		now = new Date(), sel = null, h = now.getHours(), mi = now.getMinutes(), y, mo, m, r, de = document.documentElement;
	if (!pop || !box) return false;
	if (pop.style.display == 'block' && pop.fluxBox == box) { pop.style.display = 'none'; return false; }
	pop.fluxBox = box;
	function pad(n) { return (n < 10 ? '0' : '') + n; }
	m = /^\s*(\d{1,2})[\s\/\-]+([a-z]{3})[a-z]*\.?[\s\/\-]+(\d{4})(?:\s+(\d{1,2}):(\d{2}))?/i.exec(box.value);
	if (m && (mo = 'janfebmaraprmayjunjulaugsepoctnovdec'.indexOf(m[2].toLowerCase())) % 3 == 0) {
		sel = new Date(+m[3], mo / 3, +m[1]);
		h = m[4] ? +m[4] : 0; mi = m[4] ? +m[5] : 0;
	}
	y = (sel || now).getFullYear(); mo = (sel || now).getMonth();
	function same(a, d) { return a && a.getFullYear() == y && a.getMonth() == mo && a.getDate() == d; }
	function readTime() {
		var t = pop.getElementsByTagName('input'), a = t.length > 1 ? parseInt(t[0].value, 10) : NaN, b = t.length > 1 ? parseInt(t[1].value, 10) : NaN;
		if (a >= 0 && a < 24) h = a;
		if (b >= 0 && b < 60) mi = b;
	}
	function draw() {
		var lead = (new Date(y, mo, 1).getDay() + 6) % 7, days = new Date(y, mo + 1, 0).getDate(), d, i,
			html = '<table cellspacing="0" cellpadding="2" style="font-size:11px;text-align:center"><tr>' +
				'<td><a href="#" data-a="-1">&laquo;</a></td><td colspan="5"><b>' + MON[mo] + ' ' + y + '</b></td><td><a href="#" data-a="1">&raquo;</a></td></tr><tr>';
		for (i = 0; i < 7; i++) html += '<th>' + ['Mo', 'Tu', 'We', 'Th', 'Fr', 'Sa', 'Su'][i] + '</th>';
		html += '</tr><tr>';
		for (i = 0; i < lead; i++) html += '<td></td>';
		for (d = 1; d <= days; d++) {
			if (d > 1 && (lead + d - 1) % 7 == 0) html += '</tr><tr>';
			html += '<td' + (same(now, d) ? ' style="border:1px solid #808080"' : '') + '><a href="#" data-d="' + d + '"' +
				(same(sel, d) ? ' style="font-weight:bold"' : '') + '>' + d + '</a></td>';
		}
		html += '</tr></table>';
		if (type == CAL_WITHTIME)
			html += '<div>Time <input size="2" maxlength="2" value="' + pad(h) + '"/>:<input size="2" maxlength="2" value="' + pad(mi) + '"/></div>';
		pop.innerHTML = html + '<div style="text-align:right"><a href="#" data-a="x">Close</a></div>';
	}
	pop.onclick = function (e) {
		var t = (e || window.event).target || window.event.srcElement,
			a = t.getAttribute ? t.getAttribute('data-a') : null, d = t.getAttribute ? t.getAttribute('data-d') : null;
		if (!a && !d) return true;
		if (type == CAL_WITHTIME) readTime();
		if (a == 'x') pop.style.display = 'none';
		else if (a) {
			mo += +a;
			if (mo < 0) { mo = 11; y--; } else if (mo > 11) { mo = 0; y++; }
			draw();
		} else {
			box.value = pad(+d) + ' ' + MON[mo] + ' ' + y + (type == CAL_WITHTIME ? ' ' + pad(h) + ':' + pad(mi) : '');
			pop.style.display = 'none';
			if (box.onchange) box.onchange();
		}
		return false;
	};
	draw();
	r = img.getBoundingClientRect();
	pop.style.left = Math.round(r.left + (window.pageXOffset || de.scrollLeft || 0)) + 'px';
	pop.style.top = Math.round(r.bottom + (window.pageYOffset || de.scrollTop || 0) + 2) + 'px';
	pop.style.display = 'block';
	return false;
}
