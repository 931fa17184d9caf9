/*
 * Computes a 1-based row window for one page of a data grid and carries the result between
 * requests. GetPagingController moves a requested start row back to the first row of its page,
 * then derives the total pages, the current page, the last row and the start rows for the previous
 * and next buttons. SaveToViewstate and LoadFromViewstate copy all ten values to and from a
 * StateBag under fixed keys, so a page saves them on one request and loads them on a later
 * postback.
 */
using System;
using System.Web.UI;

namespace Selsania.Flux.Core.UI.Controls.Helpers
{
	public class GridPagingController
    {
        private int _startRow;
        private int _lastRow;
        private int _rowsPerPage;
        private int _currentPage;
        private int _totalPages;
        private int _totalRecords;
        private bool _hasNextButton;
        private bool _hasPrevButton;
        private int _nextPageRowStart;
        private int _prevPageRowStart;


        public int StartRow
        {
            get
            {
                return _startRow;
            }
            set
            {
                _startRow = value;
            }
        }

        public int LastRow
        {
            get
            {
                return _lastRow;
            }
            set
            {
                _lastRow = value;
            }
        }

        public int RowsPerPage
        {
            get
            {
                return _rowsPerPage;
            }
            set
            {
                _rowsPerPage = value;
            }
        }

        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
            }
        }

        public int TotalPages
        {
            get
            {
                return _totalPages;
            }
            set
            {
                _totalPages = value;
            }
        }

        public int TotalRecords
        {
            get
            {
                return _totalRecords;
            }
            set
            {
                _totalRecords = value;
            }
        }

        public bool HasNextButton
        {
            get
            {
                return _hasNextButton;
            }
            set
            {
                _hasNextButton = value;
            }
        }

        public bool HasPrevButton
        {
            get
            {
                return _hasPrevButton;
            }
            set
            {
                _hasPrevButton = value;
            }
        }

        public int NextPageRowStart
        {
            get
            {
                return _nextPageRowStart;
            }
            set
            {
                _nextPageRowStart = value;
            }
        }

        public int PrevPageRowStart
        {
            get
            {
                return _prevPageRowStart;
            }
            set
            {
                _prevPageRowStart = value;
            }
        }

		/// <summary>
		/// These defaults describe a one-row grid. GetPagingController overwrites every field and
		/// sets the next and previous start rows to 0 rather than 1.
		/// </summary>
		public GridPagingController() 
        {
            _startRow = 1;
            _lastRow = 1;
            _rowsPerPage = 1;
            _currentPage = 1;
            _totalPages = 1;
            _totalRecords = 1;
            _hasNextButton = false;
            _hasPrevButton = false;
            _nextPageRowStart = 1;
            _prevPageRowStart = 1;
        }

        /// <summary>
        /// rpp must be at least 1, because a value of zero throws DivideByZeroException at the
        /// modulo below.
        /// </summary>
        public static GridPagingController GetPagingController(int startrow, int rpp, int totalrecords)
        {
            GridPagingController returnValue = new GridPagingController();
            returnValue.StartRow = startrow;
            returnValue.TotalRecords = totalrecords;
            returnValue.RowsPerPage = rpp;

            int RowCheckMod;

            // Check for StartRow out of bounds
            // assumes StartRow = 1 for first row, also when there are no records.
            if (returnValue.StartRow > returnValue.TotalRecords)
            {
                // The clamp to TotalRecords runs before the clamp to 1, so an empty set
                // (TotalRecords 0) ends with StartRow 1.
                returnValue.StartRow = returnValue.TotalRecords;
            }
            if (returnValue.StartRow < 1)
            {
                returnValue.StartRow = 1;
            }

            // (StartRow + rpp - 1) % rpp equals (StartRow - 1) % rpp, which is zero only for the
            // first row of a page: 1, rpp+1, 2rpp+1 and so on.
            RowCheckMod = (returnValue.StartRow + returnValue.RowsPerPage - 1) % returnValue.RowsPerPage;
            if (RowCheckMod != 0)
            {
                // Moves StartRow back to the first row of its page: with rpp 10 and StartRow 15,
                // floor(24/10) is 2, and 2*10 - 9 gives 11.
                returnValue.StartRow = Convert.ToInt32(Math.Floor((double)(returnValue.StartRow + returnValue.RowsPerPage - 1) / (double)(returnValue.RowsPerPage))) * returnValue.RowsPerPage - (returnValue.RowsPerPage - 1);
            }

            returnValue.TotalPages = Convert.ToInt32(Math.Floor((double)(returnValue.TotalRecords) / (double)(returnValue.RowsPerPage)));

            // Rounds the page count up: 25 records at 10 per page give floor 2, and since 20 < 25
            // a page is added for 3. Zero records give 0 pages.
            if ((returnValue.TotalPages * returnValue.RowsPerPage) < returnValue.TotalRecords) returnValue.TotalPages += 1;

            returnValue.LastRow = returnValue.StartRow + returnValue.RowsPerPage - 1;
            // LastRow is not yet clamped, which keeps the page exact: StartRow 21 with rpp 10
            // gives LastRow 30 and page 3, whereas the clamped 25 would give 2.
            returnValue.CurrentPage = Convert.ToInt32(Math.Floor((double)(returnValue.LastRow) / (double)(returnValue.RowsPerPage)));

            // buttons
            returnValue.HasNextButton = false;
            returnValue.HasPrevButton = false;

            // Zero marks a button that has no target.
            returnValue.NextPageRowStart = 0;
            returnValue.PrevPageRowStart = 0;


            if (returnValue.StartRow > 1)
            {
                returnValue.HasPrevButton = true;
                // StartRow is aligned to a page here, so this is the previous page's first row and
                // never below 1, for example 11 - 10 = 1.
                returnValue.PrevPageRowStart = returnValue.StartRow - returnValue.RowsPerPage;
            }
            if (returnValue.CurrentPage < returnValue.TotalPages)
            {
                returnValue.HasNextButton = true;
                // This uses the unclamped LastRow, for example 20 + 1 = 21.
                returnValue.NextPageRowStart = returnValue.LastRow + 1;
            }
            // The clamp runs last so that the page and button values above see the full page. On
            // the last page of 25 records, LastRow 30 becomes 25; with no records it becomes 0
            // while StartRow stays 1.
            if (returnValue.LastRow > returnValue.TotalRecords)
            {
                returnValue.LastRow = returnValue.TotalRecords;
            }
            return returnValue;
        }

        /// <summary>
        /// The keys are fixed, so two controllers that save to the same StateBag overwrite each
        /// other's values.
        /// </summary>
        public void SaveToViewstate(StateBag ViewState)
        {
            ViewState["StartRow"] = _startRow;
            ViewState["LastRow"] = _lastRow;
            ViewState["RowsPerPage"] = _rowsPerPage;
            ViewState["CurrentPage"] = _currentPage;
            ViewState["TotalPages"] = _totalPages;
            ViewState["TotalRecords"] = _totalRecords;
            ViewState["hasNextButton"] = _hasNextButton;
            ViewState["hasPrevButton"] = _hasPrevButton;
            ViewState["nextPageRowStart"] = _nextPageRowStart;
            ViewState["prevPageRowStart"] = _prevPageRowStart;
        }


        public void LoadFromViewstate(StateBag ViewState)
        {
            // Each value is unboxed directly, so a missing key throws; SaveToViewstate must have
            // run on an earlier request with the same bag.
            _startRow = (int)ViewState["StartRow"];
            _lastRow = (int)ViewState["LastRow"];
            _rowsPerPage = (int)ViewState["RowsPerPage"];
            _currentPage = (int)ViewState["CurrentPage"];
            _totalPages = (int)ViewState["TotalPages"];
            _totalRecords = (int)ViewState["TotalRecords"];
            _hasNextButton = (bool)ViewState["hasNextButton"];
            _hasPrevButton = (bool)ViewState["hasPrevButton"];
            _nextPageRowStart = (int)ViewState["nextPageRowStart"];
            _prevPageRowStart = (int)ViewState["prevPageRowStart"];
        }
    }
}
