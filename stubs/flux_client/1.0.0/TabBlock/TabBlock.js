/* Flux client stand-in (see ../../README.md). TabBlock.cs renders each tab cell as id '<ContainerID>tab'. */
function __Flux_SetActiveTab(tabId, hiddenId, containerId) {
	var tab = document.getElementById(tabId), block = tab, cells, c, h, i;
	if (!tab) return;
	while (block && !/\bStyleTabBlockCell\b/.test(block.className || '')) block = block.parentNode;
	cells = (block || document).getElementsByTagName('td');
	for (i = 0; i < cells.length; i++) {
		if (/^StyleTab(In)?[Aa]ctive$/.test(cells[i].className) && /tab$/.test(cells[i].id)) {
			cells[i].className = 'StyleTabInactive';
			c = document.getElementById(cells[i].id.slice(0, -3));
			if (c) c.style.display = 'none';
		}
	}
	tab.className = 'StyleTabActive';
	c = document.getElementById(containerId);
	if (c) c.style.display = '';
	h = document.getElementById(hiddenId) || document.getElementsByName(hiddenId)[0];
	if (h) h.value = containerId;
}
