/* Flux client stand-in (see ../../README.md). Validator evaluation function (AssetFileUploadValidator.cs):
   valid when a file is chosen (<id>_value) or, in upload mode, a file is picked for upload. */
function AFU_Validate(val) {
	var id = val.controltovalidate || val.getAttribute('controltovalidate'),
		v = document.getElementById(id + '_value'), f = document.getElementById(id + '_fileupload'),
		m = document.getElementById(id + '_currentmode'),
		ok = (!!v && v.value != '') || (!!f && f.value != '' && !!m && m.value == 'upload');
	if (window.theForm && theForm.ValidatorUpdateDisplay) theForm.ValidatorUpdateDisplay(val, ok); // Mono's script leaves the display to us
	return ok;
}
/* evaluationfunction is written as a plain attribute: bind it as the property WebUIValidation calls. */
(function (n, f) {
	function b() { var s = document.getElementsByTagName('span'), i; for (i = 0; i < s.length; i++) if (s[i].getAttribute('evaluationfunction') == n) s[i].evaluationfunction = f; }
	if (document.addEventListener) document.addEventListener('DOMContentLoaded', b, false); else window.attachEvent('onload', b);
})('AFU_Validate', AFU_Validate);
