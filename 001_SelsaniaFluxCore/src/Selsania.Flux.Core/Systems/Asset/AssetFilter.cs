namespace Selsania.Flux.Core.Systems.Asset
{
    /// <summary>
    /// A file filter of the asset manager: its caption and its file mask (e.g. *.jpg;*.gif).
    /// </summary>
    public class AssetFilter
    {
        private string _Text = "";
        public string Text
        {
            get
            {
                return _Text;
            }
        }

        private string _Mask = "";
        public string Mask
        {
            get
            {
                return _Mask;
            }
        }

        public AssetFilter(string text, string mask)
        {
            _Text = text;
            _Mask = mask;
        }
    }
}
