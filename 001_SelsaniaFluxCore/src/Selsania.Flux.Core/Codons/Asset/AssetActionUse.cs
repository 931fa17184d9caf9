using System;

namespace Selsania.Flux.Core.Codons.Asset
{
    /// <summary>
    /// What an asset action applies to; the values are the bits of AssetAction's usemask.
    /// </summary>
    [Flags]
    public enum AssetActionUse
    {
        /// <summary>
        /// Values are separate bits so uses can be combined in one mask, e.g. FILE | FOLDER = 6.
        /// </summary>
        ROOT = 1,
        FILE = 2,
        FOLDER = 4
    }
}
