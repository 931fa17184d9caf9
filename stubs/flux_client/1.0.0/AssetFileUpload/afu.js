/* Flux client stand-in (see ../../README.md). AssetFileUpload.cs renders <id>_select (text box + buttons),
   <id>_upload (file input <id>_fileupload), hidden <id>_value (chosen file), <id>_selectlocation and
   <id>_currentmode ("select"/"upload"). The real package opened an asset browser; this asks for the path. */
function AFU_Select(id, root) {
	var v = document.getElementById(id + '_value'), t = document.getElementById(id + '_text'),
		loc = document.getElementById(id + '_selectlocation'), s;
	if (!v) return false;
	s = window.prompt('Asset file path:', v.value || (loc ? loc.value.replace(/\/?$/, '/') : '~/assets/'));
	if (s != null && (s = s.replace(/^\s+|\s+$/g, '')) != '') {
		v.value = s;
		if (t) t.value = s;
	}
	return false;
}
function AFU_Clear(id) {
	var v = document.getElementById(id + '_value'), t = document.getElementById(id + '_text');
	if (v) v.value = '';
	if (t) t.value = '';
	return false;
}
function AFU_UploadMode(id) { return AFU_SelectMode(id, true); }
function AFU_SelectMode(id, upload) {
	var s = document.getElementById(id + '_select'), u = document.getElementById(id + '_upload'), m = document.getElementById(id + '_currentmode');
	if (s) s.style.display = upload ? 'none' : '';
	if (u) u.style.display = upload ? '' : 'none';
	if (m) m.value = upload ? 'upload' : 'select';
	return false;
}
