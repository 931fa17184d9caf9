/* Flux client stand-in (see ../../README.md): row hover highlight for StandardDataGrid. */
function StandardDataGrid_RowOver(row) {
	if (row.fluxBg === undefined) row.fluxBg = row.style.backgroundColor;
	row.style.backgroundColor = '#dde3fe';
}
function StandardDataGrid_RowOut(row) {
	if (row.fluxBg !== undefined) row.style.backgroundColor = row.fluxBg;
}
