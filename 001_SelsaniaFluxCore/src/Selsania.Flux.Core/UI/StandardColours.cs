/*
 * Shared static colours for normal, alternating and selected grid rows and for headers, each as a
 * background and foreground pair. The fields are writable, so a change is seen by every reader.
 */
using System.Drawing;

namespace Selsania.Flux.Core.UI
{
	public class StandardColours
	{
        public static Color ItemBack = ColorTranslator.FromHtml("#f9faff");
        public static Color ItemFore = Color.Black;
        
        public static Color AltItemBack = ColorTranslator.FromHtml("#ebeefe");
        public static Color AltItemFore = Color.Black;

        public static Color SelItemBack = ColorTranslator.FromHtml("#c8d1fd");
        public static Color SelItemFore = Color.Black;

        public static Color HeaderBack = ColorTranslator.FromHtml("#999999");
        public static Color HeaderFore = ColorTranslator.FromHtml("#eeeeee");
	}
	
}
