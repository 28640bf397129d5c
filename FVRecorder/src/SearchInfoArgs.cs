using System;

namespace FVRecorder
{
    /// <summary>
    /// Arguments used when a search has been succesfull or not.
    /// </summary>
    public class SearchInfoArgs : EventArgs
    {
        /// <summary>
        /// Event data for a search; found starts false and is set once the search result is known.
        /// </summary>
        public string searchText;
        public int searchOffset;
        public bool found;

        public SearchInfoArgs(string searchText,int searchOffset)
        {
            this.searchOffset = searchOffset;
            this.searchText = searchText;
            this.found = false;
        }
    }
}
