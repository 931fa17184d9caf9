using System;

namespace Selsania.Flux.Core.Systems.UI.Menus
{
    /// <summary>
    /// An entry of an administration menu: a link with its text and target frame.
    /// </summary>
    public interface IMenuEntry
    {
        String NavigateUrl { get; }

        String Text { get; }

        /// <summary>
        /// Target names the frame or window the link opens in.
        /// </summary>
        String Target { get; }
    }
}
