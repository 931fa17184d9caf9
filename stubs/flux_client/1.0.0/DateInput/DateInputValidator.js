/* Flux client stand-in (see ../../README.md). Evaluation function of DateInputValidator.cs: valid for a date
   DateTime.Parse reads ("05 Mar 2024 14:30", "5/3/2024", "2024-03-05 14:30"); empty only if allownull="True". */
function MCD_ValidateDateTime(val) {
	var el = document.getElementById(val.controltovalidate || val.getAttribute('controltovalidate')),
		s = el ? el.value.replace(/^\s+|\s+$/g, '') : '', ok = false, m, mo,
		an = val.allownull !== undefined ? val.allownull : val.getAttribute('allownull');
	function date(y, mo, d) {
		var t;
		if (y < 100) y += y < 30 ? 2000 : 1900;
		t = new Date(y, mo, d);
		return t.getFullYear() == y && t.getMonth() == mo && t.getDate() == d;
	}
	if (s == '') ok = String(an).toLowerCase() == 'true';
	else if ((m = /^(\d{1,4})[\s\/.\-]+([a-z]+|\d{1,2})\.?[\s\/.\-,]+(\d{1,4})(?:[\sT]+(\d{1,2}):(\d{2})(?::(\d{2}))?)?$/i.exec(s)) &&
			(!m[4] || (+m[4] < 24 && +m[5] < 60 && (!m[6] || +m[6] < 60)))) {
		if (/\D/.test(m[2])) {
			mo = 'janfebmaraprmayjunjulaugsepoctnovdec'.indexOf(m[2].substr(0, 3).toLowerCase());
			ok = m[2].length >= 3 && mo % 3 == 0 && m[1].length <= 2 && date(+m[3], mo / 3, +m[1]);
		} else if (m[1].length == 4) ok = date(+m[1], +m[2] - 1, +m[3]);
		else ok = m[1].length <= 2 && m[3].length != 3 && (date(+m[3], +m[2] - 1, +m[1]) || date(+m[3], +m[1] - 1, +m[2]));
	}
	if (window.theForm && theForm.ValidatorUpdateDisplay) theForm.ValidatorUpdateDisplay(val, ok); // Mono's script leaves the display to us
	return ok;
}
/* evaluationfunction is written as a plain attribute: bind it as the property WebUIValidation calls. */
(function (n, f) {
	function b() { var s = document.getElementsByTagName('span'), i; for (i = 0; i < s.length; i++) if (s[i].getAttribute('evaluationfunction') == n) s[i].evaluationfunction = f; }
	if (document.addEventListener) document.addEventListener('DOMContentLoaded', b, false); else window.attachEvent('onload', b);
})('MCD_ValidateDateTime', MCD_ValidateDateTime);
