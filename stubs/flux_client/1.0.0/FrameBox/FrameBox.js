/* Flux client stand-in (see ../../README.md). FrameBox.cs: var <id>JS = new __FrameBox('<id>');
   the box is the PanelBox table <id>, its frame the iframe <id>Frame. */
function __FrameBox(id) {
	this.id = id;
	this.box = document.getElementById(id);
	this.frame = document.getElementById(id + 'Frame');
}
