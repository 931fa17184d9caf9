/* Flux client stand-in (see ../../README.md). ContentLink.cs renders <id>_text (title box) and <id>_value
   (hidden node id, -1 = none). The real package opened the administration site's content picker under
   root; this stand-in asks for the content id, the server shows its title after the post back. */
function CL_Select(id, root) {
	var v = document.getElementById(id + '_value'), t = document.getElementById(id + '_text'), s;
	if (!v) return false;
	s = window.prompt('Content id to link to:', v.value == '-1' ? '' : v.value);
	if (s == null) return false;
	s = s.replace(/^\s+|\s+$/g, '');
	if (/^\d+$/.test(s)) {
		v.value = s;
		if (t) t.value = 'Content #' + s;
	} else if (s != '') window.alert('A content id is a whole number.');
	return false;
}
function CL_Clear(id) {
	var v = document.getElementById(id + '_value'), t = document.getElementById(id + '_text');
	if (v) v.value = '-1';
	if (t) t.value = 'Nothing Selected';
	return false;
}
