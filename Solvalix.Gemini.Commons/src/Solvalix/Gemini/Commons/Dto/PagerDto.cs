/*
 * Computes paging state for a list once, in the constructor, from the total item count, the page
 * size, the 1-based current page and the number of items on that page. All values are read-only
 * afterwards. Calculate resets every flag, then derives the page count, which nearby page links
 * exist, and the item range shown.
 */
namespace Solvalix.Gemini.Commons.Dto {
	public class PagerDto {
		private PagerDto() {}

		public PagerDto(string url, string queryString, int totalItems, int pageSize, int currentPage,
		                int currentPageItemsCount) {
			Url = url;
			QueryString = queryString;

			TotalItems = totalItems;
			PageSize = pageSize;
			// With no items, CurrentPage becomes 0 whatever value was passed in.
			CurrentPage = totalItems == 0 ? 0 : currentPage;
			CurrentPageItemsCount = currentPageItemsCount;

			Calculate();
		}

		public string Url { get; private set; }
		public string QueryString { get; private set; }

		public int TotalItems { get; private set; }
		public int PageSize { get; private set; }
		public int CurrentPage { get; private set; }
		public int CurrentPageItemsCount { get; private set; }
		public int TotalPages { get; private set; }
		public int StartItemIndex { get; private set; }
		public int EndItemIndex { get; private set; }

		public bool HasLessPages { get; private set; }
		public bool HasPreviousPage { get; private set; }
		public bool HasCurrentPage { get; private set; }
		public bool HasNext1Page { get; private set; }
		public bool HasNext2Page { get; private set; }
		public bool HasNext3Page { get; private set; }
		public bool HasMorePages { get; private set; }
		public bool HasMorePreviousPages { get; private set; }

		private void Calculate() {
			TotalPages = 1;
			HasLessPages = HasPreviousPage = HasNext1Page = HasNext2Page = HasNext3Page = HasCurrentPage = HasMorePages =
				               HasMorePreviousPages = false;

			if (TotalItems > 0 && PageSize > 0) {
				// Ceiling division: 25 items at 10 per page gives 2 + 1 = 3 pages, while 20 items
				// gives 2.
				TotalPages = TotalItems / PageSize + (TotalItems % PageSize == 0 ? 0 : 1);
			}

			if (TotalPages > 1) {
				// All flags stay false on a single page. For example, page 3 of 5 sets less,
				// previous, next 1 and next 2 to true, and next 3 and more to false.
				HasLessPages = CurrentPage - 2 >= 1;
				HasPreviousPage = CurrentPage - 1 >= 1;
				HasCurrentPage = true;
				HasNext1Page = CurrentPage + 1 <= TotalPages;
				HasNext2Page = CurrentPage + 2 <= TotalPages;
				HasNext3Page = CurrentPage + 3 <= TotalPages;
				HasMorePages = CurrentPage + 4 <= TotalPages;
				// True near the end when enough pages lie behind: page 9 of 10 gives 1 <= 2 and 6
				// > 1.
				HasMorePreviousPages = TotalPages - CurrentPage <= 2 && CurrentPage - 3 > 1;
			}

			// Page 3 with a page size of 10 holding 7 items gives items 21 to 27.
			StartItemIndex = ((CurrentPage - 1) * PageSize) + 1;
			EndItemIndex = StartItemIndex + CurrentPageItemsCount - 1;
		}
	}
}
