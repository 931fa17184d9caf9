/* Flux client stand-in (see ../../README.md). Validator evaluation function (ContentLinkValidator.cs):
   valid when the ContentLink's hidden <id>_value holds a node id other than -1. */
function CL_Validate(val) {
	var v = document.getElementById((val.controltovalidate || val.getAttribute('controltovalidate')) + '_value'),
		ok = !!v && /^\s*-?\d+\s*$/.test(v.value) && parseInt(v.value, 10) != -1;
	if (window.theForm && theForm.ValidatorUpdateDisplay) theForm.ValidatorUpdateDisplay(val, ok); // Mono's script leaves the display to us
	return ok;
}
/* evaluationfunction is written as a plain attribute: bind it as the property WebUIValidation calls. */
(function (n, f) {
	function b() { var s = document.getElementsByTagName('span'), i; for (i = 0; i < s.length; i++) if (s[i].getAttribute('evaluationfunction') == n) s[i].evaluationfunction = f; }
	if (document.addEventListener) document.addEventListener('DOMContentLoaded', b, false); else window.attachEvent('onload', b);
})('CL_Validate', CL_Validate);
