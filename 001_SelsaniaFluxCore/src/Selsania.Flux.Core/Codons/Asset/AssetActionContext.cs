using System;
using System.Web.UI;
using System.IO;

namespace Selsania.Flux.Core.Codons.Asset
{
    public class AssetActionContext
    {
        private Page _Page = null;
        /// <summary>
        /// Gets the owner page in which the action will be delegated to.
        /// </summary>
        public Page Page
        {
            get 
            {
                return _Page; 
            }
        }

        private String _Path = "";
        /// <summary>
        /// Gets the virtual path of the selection.
        /// </summary>
        public string Path
        {
            get 
            { 
                return _Path; 
            }
        }

        private String _Filename = "";
        /// <summary>
        /// Gets the filename of the action. This will be blank if it is a folder. If the path is the root, both Path and filename will be blank.
        /// </summary>
        public string Filename
        {
            get 
            { 
                return _Filename; 
            }
        }

        private AssetActionUse _State = AssetActionUse.FILE;
        /// <summary>
        /// Gets the use of the action. Either targeting a folder or file.
        /// </summary>
        public AssetActionUse State
        {
            get 
            { 
                return _State; 
            }
        }

        private String _Extension = "";
        /// <summary>
        /// Gets the extension (UPPERCASE) of the action filename. Will be empty if a folder / root
        /// </summary>
        public string Extension
        {
            get 
            {
                return _Extension; 
            }
        }

        /// <summary>
        /// State is derived in order: any file is FILE, an empty filename is FOLDER, and an empty
        /// filename at exactly "~/assets" becomes ROOT. ROOT must be checked last so it overrides
        /// FOLDER.
        /// </summary>
        public AssetActionContext(Page OwnerPage, string SelectedPath, string SelectedFile)
        {
            _Page = OwnerPage;
            _Path = SelectedPath;
            _Filename = SelectedFile;
            // The extension keeps its dot, so "logo.png" gives ".PNG". A null SelectedFile throws
            // here because GetExtension(null) returns null.
            _Extension = System.IO.Path.GetExtension(_Filename).ToUpper();
            _State = AssetActionUse.FILE;

            if (_Filename == "")
                _State = AssetActionUse.FOLDER;

            // This is an exact, case-sensitive match, so "~/assets/" stays FOLDER.
            if (_Filename == "" && _Path == "~/assets")
                _State = AssetActionUse.ROOT;
        }
    }
}
