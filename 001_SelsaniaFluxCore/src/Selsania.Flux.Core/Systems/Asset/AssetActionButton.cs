/*
 * Holds the four values for one asset action button: a caption, the URL the action goes to, a
 * script run before it and a target. All four are set once in the constructor and are read-only
 * afterwards.
 */
using Selsania.Flux.Core.Extensions.Codons;

namespace Selsania.Flux.Core.Systems.Asset
{
    public class AssetActionButton
    {
        private string _Caption = "";
        public string Caption
        {
            get
            {
                return _Caption;
            }
        }

        private string _ActionUrl = "";
        public string ActionUrl
        {
            get
            {
                return _ActionUrl;
            }
        }

        private string _PreActionScript = "";
        public string PreActionScript
        {
            get
            {
                return _PreActionScript;
            }
        }

        private string _Target = "";
        public string Target
        {
            get
            {
                return _Target;
            }
        }

        /// <summary>
        /// Arguments map in order to Caption, ActionUrl, PreActionScript and Target. None is
        /// checked, so a null argument stays null.
        /// </summary>
        public AssetActionButton(string caption, string action, string preaction, string target)
        {
            _Caption = caption;
            _ActionUrl = action;
            _PreActionScript = preaction;
            _Target = target;
        }

     

    }

}
