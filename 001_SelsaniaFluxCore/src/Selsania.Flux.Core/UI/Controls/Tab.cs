using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// A tab of a TabBlock: its title and the ID of the client element it shows.
    /// </summary>
    public class Tab : IStateManager
    {
        private bool _isTrackingViewState;
        private StateBag _viewState;

        public Tab() {
        }

        /// <summary>
        /// Created on first use. If tracking already started, the new bag must track too, or values
        /// set afterwards are not marked dirty and are never saved.
        /// </summary>
        private StateBag ViewState {
            get {
                if (_viewState == null) {
                    _viewState = new StateBag(false);
                    if (_isTrackingViewState)
                        ((IStateManager)_viewState).TrackViewState();
                }
                return _viewState;
            }
        }

        /// <summary>
        /// Gets or sets the text shown on the tab.
        /// </summary>
        public string Title {
            get {
                // A value that was never set reads as an empty string, never null.
                string s = (string)ViewState["Title"];
                return (s == null) ? string.Empty : s;
            }
            set {
                ViewState["Title"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the client ID of the element shown when the tab is active.
        /// </summary>
        public string ContainerID {
            get {
                string s = (string)ViewState["ContainerID"];
                return (s == null) ? string.Empty : s;
            }
            set {
                ViewState["ContainerID"] = value;
            }
        }

        /// <summary>
        /// Marks the whole state of the tab as changed, so that it is saved.
        /// </summary>
        public void SetDirty() {
            // Marks every entry present as dirty, so SaveViewState returns all of them and not
            // only the ones changed since tracking began.
            ViewState.SetDirty(true);
        }

        bool IStateManager.IsTrackingViewState {
            get { return _isTrackingViewState; }
        }

        void IStateManager.TrackViewState() {
            _isTrackingViewState = true;
            if (_viewState != null)
                ((IStateManager)_viewState).TrackViewState();
        }

        /// <summary>
        /// Null when no value was ever set; TabCollection takes null as "this tab is unchanged".
        /// </summary>
        object IStateManager.SaveViewState() {
            if (_viewState != null)
                return ((IStateManager)_viewState).SaveViewState();
            return null;
        }

        void IStateManager.LoadViewState(object state) {
            if (state != null)
                ((IStateManager)ViewState).LoadViewState(state);
        }
    }
}
