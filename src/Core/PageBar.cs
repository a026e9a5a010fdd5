/*
 * Holds a grid's paging state (page index, page size, total item count and selected row) and has
 * no behavior of its own.
 */
namespace Core.Model
{
    /// <summary>
    /// Grid 的分頁狀態
    /// </summary>
    public class PageBar
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int ItemsCount { get; set; }
        public int SelectedIndex { get; set; }
    }
}

namespace Core.Exceptions
{
    // 頁面有引用，目前沒有成員被呼叫
}
