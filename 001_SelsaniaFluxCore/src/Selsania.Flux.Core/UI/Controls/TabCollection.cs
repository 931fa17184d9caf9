using System;
using System.Collections;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls
{
    /// <summary>
    /// Tab list that saves its view state in one of two forms: a full list of every tab's state, or
    /// only the changed tabs with their indices.
    /// </summary>
    public class TabCollection : IList, ICollection, IEnumerable, 
    						IStateManager
    {
        /// <summary>
        /// The tabs that are managed by this collection.
        /// </summary>
        private ArrayList _tabs;

        /// <summary>
        /// Indicates whether or not view state management is enabled.
        /// </summary>
        private bool _isTrackingViewState;

        /// <summary>
        /// Indicates that our Tab collection has changed, and we need to
        /// save the complete state view state instead of just the dirty
        /// Tab's states.
        /// </summary>
        private bool _saveAll;

        /// <summary>
        /// Internal, so only this assembly creates the collection, as TabBlock.Tabs does.
        /// </summary>
        internal TabCollection() {
            _tabs = new ArrayList();
        }

        /// <summary>
        /// Gets the Tab at the specified index.
        /// </summary>
        public Tab this[int index] {
            get {
                return (Tab)_tabs[index];
            }
        }
 
        /// <summary>
        /// Inserts the specified tab into the collection
        /// at the specified index.
        /// </summary>
        public void Insert(int index, Tab item) {
            if (item == null)
                throw new ArgumentNullException("item");

            _tabs.Insert(index, item);

            // An insert shifts the indices of every later tab, so the index-based save would put
            // states at the wrong positions; _saveAll switches to the full form.
            if (_isTrackingViewState) {
                ((IStateManager)item).TrackViewState();
                _saveAll = true;
            }
        }
 
        /// <summary>
        /// Removes the specified tab from the collection.
        /// </summary>
        public void Remove(Tab item) {
            if (item == null)
                throw new ArgumentNullException("item");

            int i = IndexOf(item);

            if (i >= 0)
                RemoveAt(i);
        }
 
        /// <summary>
        /// Returns <code>true</code> if the specified Tab exists in the 
        /// collection; <code>false</code> if it does not.
        /// </summary>
        public bool Contains(Tab item) {
            if (item == null)
                return false;
            return _tabs.Contains(item);
        }
 
        /// <summary>
        /// Returns the zero-based index of the specified Tab in the
        /// collection.
        /// </summary>
        public int IndexOf(Tab item) {
            if (item == null)
                throw new ArgumentNullException("item");
            return _tabs.IndexOf(item);
        }
 
        /// <summary>
        /// Adds the specified Tab to the collection, and returns its
        /// zero-based index in the collection.
        /// </summary>
        public int Add(Tab item) {
            if (item == null)
                throw new ArgumentNullException("item");

            _tabs.Add(item);

            // Add appends, so existing indices stay valid. Marking the new tab dirty is enough for
            // it to be saved with its index.
            if (_isTrackingViewState) {
                ((IStateManager)item).TrackViewState();
                item.SetDirty();
            }

            // The new tab is always last, so its index is Count - 1.
            return _tabs.Count - 1;
        }
 
        /// <summary>
        /// Returns <code>true</code> if the collection is read-only; otherwise,
        /// <code>false</code>.  The TabCollection is always read-write unless
        /// it is a read-only collection.
        /// </summary>
        public bool IsReadOnly {
            get { return false; }
        }

 
        object IList.this[int index] {
            get {
                return _tabs[index];
            }
            set {
                // The cast runs before the store, so a non-Tab value throws and leaves the list
                // unchanged.
                _tabs[index] = (Tab)value;
                if (_isTrackingViewState) {
                    ((IStateManager)value).TrackViewState();
                    // Replacing a tab in place also forces the full form, since the old tab's
                    // saved index no longer applies.
                    _saveAll = true;
                }
            }
        }
 
        /// <summary>
        /// Removes the Tab at the specified index from the collection.
        /// </summary>
        public void RemoveAt(int index) {
            // Removal shifts later indices, so the full form is needed.
            _tabs.RemoveAt(index);
            if (_isTrackingViewState)
                _saveAll = true;
        }
 
        void IList.Insert(int index, object item) {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!(item is Tab))
                throw new ArgumentException("item must be a Tab");

            Insert(index, (Tab)item);
        }
 
        void IList.Remove(object item) {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!(item is Tab))
                throw new ArgumentException("item must be a Tab");

            Remove((Tab)item);
        }
 
        bool IList.Contains(object item) {
            // A non-Tab becomes null through "as", so this returns false instead of throwing.
            return Contains(item as Tab);
        }
 
        /// <summary>
        /// Removes all tabs from the collection.
        /// </summary>
        public void Clear() {
            _tabs.Clear();
            // After Clear, _saveAll makes SaveViewState return an empty list, so the next load
            // leaves no tabs.
            if (_isTrackingViewState)
                _saveAll = true;
        }
 
        int IList.IndexOf(object item) {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!(item is Tab))
                throw new ArgumentException("item must be a tab");

            return IndexOf((Tab)item);
        }
 
        int IList.Add(object item) {
            if (item == null)
                throw new ArgumentNullException("item");
            if (!(item is Tab))
                throw new ArgumentException("item must be a tab");

            return Add((Tab)item);
        }
 
        /// <summary>
        /// Returns <code>true</code> if the collection is fixed size; otherwise,
        /// <code>false</code>.  TabCollection is collections are never fixed
        /// size.
        /// </summary>
        public bool IsFixedSize {
            get { return false; }
        }
     
        /// <summary>
        /// Returns true if the collection is synchronized; otherwise
        /// <code>false</code>.
        /// </summary>
        public bool IsSynchronized {
            get { return false; }
        }
 
        /// <summary>
        /// Returns the number of Tabs in the collection.
        /// </summary>
        public int Count {
            get {
                return _tabs.Count;
            }
        }
 
        /// <summary>
        /// Copies the TabCollection Array to the specified array object 
        /// beginning at the specified index.
        /// </summary>
        public void CopyTo(Array array, int index) {
            _tabs.CopyTo(array, index);
        }
 
        /// <summary>
        /// Returns an object that can be used to synchronize access to the 
        /// TabCollection.
        /// </summary>
        public object SyncRoot {
            // The collection itself is the lock object; the collection takes no locks of its own.
            get { return this; }
        }
 
        /// <summary>
        /// Returns an IEnumerator that can be used to iterate over the 
        /// contents of the collection.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return _tabs.GetEnumerator();
        }
 
        /// <summary>
        /// Enables state management on the collection and its items.
        /// Implemented from IStateManager.
        /// </summary>
        public void TrackViewState() {
            _isTrackingViewState = true;

            // Enable state management on our items
            foreach (Tab tab in _tabs) {
                ((IStateManager)tab).TrackViewState();
            }
        }
 
        /// <summary>
        /// Returns <code>true</code> if view state management is enabled on 
        /// the collection; otherwise, <code>false</code>.
        /// </summary>
        public bool IsTrackingViewState {
            get { return _isTrackingViewState; }
        }
 
        /// <summary>
        /// Returns an ArrayList for the full form, a Pair(indices, states) for the changed-tabs
        /// form, or null when no tab has state. LoadViewState tells the forms apart by type.
        /// </summary>
        public object SaveViewState() {
            if (_saveAll) {
                // Save the state of all of the Tabs, to ensure that the
                // relevant Tab positions are preserved.
                ArrayList list = new ArrayList(Count);
                // The full list has one entry per tab in current order, so list position equals
                // tab index on load.
                for (int i = 0; i < Count; i++) {
                    Tab tab = (Tab)_tabs[i];

                    // In case the user has removed the original Tab,
                    // and inserted it somewhere else, we want to force
                    // the state to save.
                    tab.SetDirty();

                    list.Add(((IStateManager)tab).SaveViewState());
                }

                // an empty list too, so that removing every Tab is kept
                return list;
            }
            else {
                // Only save the state of the Tabs that are marked as
                // "Dirty" (i.e., have changed at runtime).  This can help
                // reduce the size of the view state by only storing
                // changes to Tabs instead of saving the entire Tab
                // collection.
                ArrayList list = new ArrayList();
                ArrayList indices = new ArrayList();

                for (int i = 0; i < Count; i++) {
                    Tab tab = (Tab)_tabs[i];
                    // A null state means the tab is unchanged and is left out. Example: three tabs
                    // where only tab 2 changed gives Pair([2], [state of tab 2]).
                    object state = ((IStateManager)tab).SaveViewState();
                    if (state != null) {
                        // Add a pair of the Tab index, and its state
                        list.Add(state);
                        indices.Add(i);
                    }
                }

                if (indices.Count > 0)
                    return new Pair(indices, list);
            }

            return null;
        }
 
        public void LoadViewState(object state) {
            if (state == null)
                return;

            if (state is Pair) {
                // Retrieve the pair of the index and state, and use those
                // to restore view state to the specific item.
                Pair pair = (Pair)state;
                ArrayList indices = (ArrayList)pair.First;
                ArrayList tabState = (ArrayList)pair.Second;
                for (int i = 0; i < indices.Count; i++) {
                    int index = (int)indices[i];
                    // Saved indices are ascending. An index past the end belongs to a tab added
                    // after tracking began, and it is recreated by appending.
                    if (index < Count) {
                        // Retrieve the item at the specified index...
                        ((IStateManager)_tabs[index]).LoadViewState(tabState[i]);
                    }
                    else {
                        // Create the Tab
                        Tab tab = new Tab();
                        // Add comes before LoadViewState. When tracking, Add marks the new tab
                        // dirty, so it is saved again on the next request.
                        Add(tab);
                        ((IStateManager)tab).LoadViewState(tabState[i]);
                    }
                }
            }
            else {
                // Attempt to recreate the tabs.

                // Mark the collection as dirty, so that we re-save
                // all Tabs at once.  Otherwise, we would save the
                // 'dirty' state, and on page reload, we would only
                // recreate the tabs that were changed, instead of
                // recreating the entire collection.
                _saveAll = true;

                // Retrieve the entire Tabs collection
                ArrayList list = (ArrayList)state;
                int i;
                int count = list.Count;
                // The loaded list replaces the current tabs, including any parsed from markup.
                _tabs = new ArrayList(count);

                for (i = 0; i < count; i++) {
                    Tab tab = new Tab();
                    // Add before LoadViewState, so a collection that is already tracking sets
                    // tracking on each tab before its values load.
                    Add(tab);
                    ((IStateManager)tab).LoadViewState(list[i]);
                }
            }
        }
    }
}
