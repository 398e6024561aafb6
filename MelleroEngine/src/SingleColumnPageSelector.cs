/*
 * Tracks a selected index over ItemAmount items split into pages of Row items each, so the index
 * is page * Row plus the position inside the page. Up and down wrap inside the current page, left
 * and right wrap across pages, and every change ends in ClampSelected, which pulls the index back
 * into 0..ItemAmount-1 and reports whether it had to. Row must be non-zero, since every move takes
 * selected % Row.
 */
using System.Windows.Forms;

namespace Mellero.Engine
{
    public class SingleColumnPageSelector
    {
        public int ItemAmount { get; private set; }

        public int Row { get; private set; }

        private int selected;
        public int Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                ClampSelected();
            }
        }

        private SingleColumnPageSelector() { }

        public SingleColumnPageSelector(int itemAmount, int row)
        {
            ItemAmount = itemAmount;
            Row = row;
            selected = 0;
        }

        /// <summary>
        /// Unlike the constructor, this keeps the current selection and only clamps it to the new
        /// item count.
        /// </summary>
        public void Initialize(int itemAmount, int row)
        {
            ItemAmount = itemAmount;
            Row = row;
            ClampSelected();
        }

        public bool IsMultiPage()
        {
            if (ItemAmount > Row)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false when the index had to be corrected; with ItemAmount 0 it is first set to
        /// -1 and then back to 0.
        /// </summary>
        private bool ClampSelected()
        {
            bool result = true;
            if (selected >= ItemAmount)
            {
                selected = ItemAmount - 1;
                result = false;
            }
            if (selected < 0)
            {
                selected = 0;
                result = false;
            }
            return result;
        }

        public void MoveUp()
        {
            // From the page top it jumps to the page bottom; on a short last page the clamp stops
            // at the last item.
            if (IsOnTheTop())
                selected += Row - 1;
            else
                --selected;
            ClampSelected();
        }

        public void MoveDown()
        {
            // At the page bottom, or on the last item of a short page, it returns to the top of
            // the same page.
            if (IsOnTheBottom())
                selected -= selected % Row;
            else
                ++selected;
            ClampSelected();
        }

        public void MoveLeft()
        {
            if (IsOnTheFirstPage())
            {
                int beforeRemainder = selected % Row;
                // Start of the last partial page. With ItemAmount 10, Row 4 and selected 2 this
                // gives 10 - 2 = 8, plus 2 is 10, clamped to 9; with ItemAmount 8 the start equals
                // 8, so one page back (4) is used instead.
                selected = ItemAmount - ItemAmount % Row;
                if (selected == ItemAmount)
                    selected -= Row;
                selected += beforeRemainder;
            }
            else
                selected -= Row;
            ClampSelected();
        }

        public void MoveRight()
        {
            if (IsOnTheLastPage())
            {
                // Wraps to the first page, keeping the position inside the page.
                selected = Selected % Row;
            }
            else
                selected += Row;
            ClampSelected();
        }

        /// <summary>
        /// ターゲットの行に行く
        /// </summary>
        /// <param name="targetRow">ターゲットの行</param>
        /// <returns>範囲内に収まっていたかどうか</returns>
        public bool Go2TargetRow(int targetRow)
        {
            int columnRemainder = Selected % Row;
            selected -= columnRemainder;
            selected += targetRow;

            return ClampSelected();
        }

        /// <summary>
        /// ターゲットの行に行く(範囲外の場合は何もしない)
        /// </summary>
        /// <param name="targetRow">ターゲットの行</param>
        /// <returns>範囲内に収まっていたかどうか</returns>
        public bool Go2TargetRowNotClamp(int targetRow)
        {
            int columnRemainder = Selected % Row;
            int tmpSelected = selected;

            tmpSelected -= columnRemainder;
            tmpSelected += targetRow;
            // Only the upper bound is checked before committing; a negative result is still
            // clamped to 0.
            if (tmpSelected > ItemAmount - 1)
                return false;
            selected = tmpSelected;

            return ClampSelected();
        }

        /// <summary>
        /// ターゲットの列に移動する
        /// 行はそのまま
        /// </summary>
        /// <param name="column">ターゲットの列</param>
        /// <returns>範囲内に収まっていたかどうか</returns>
        public bool Go2TargetColumn(int column)
        {
            int remainder = selected % Row;
            // Here column counts pages: Row 4, selected 5 and column 2 give 8 + 1 = 9.
            selected = Row * column;
            selected += remainder;
            return ClampSelected();
        }

        private bool IsOnTheTop()
        {
            if (selected % Row == 0)
                return true;
            else
                return false;
        }

        private bool IsOnTheBottom()
        {
            if ((selected % Row == (Row - 1)) || selected == ItemAmount - 1)
                return true;
            else
                return false;
        }

        private bool IsOnTheFirstPage()
        {
            if (selected - Row < 0)
                return true;
            return false;
        }

        private bool IsOnTheLastPage()
        {
            int itemAmountRemainder = ItemAmount % Row;
            if (itemAmountRemainder == 0)
                return selected >= ItemAmount - Row;

            // Items from selected to the end plus the in-page offset equal the last page's size
            // only on that page: ItemAmount 10, Row 4, selected 8 gives 2 + 0 = 2 (true), while
            // selected 5 gives 5 + 1 = 6 (false).
            int itemAmountRemainderAmount = ItemAmount - selected;

            return itemAmountRemainder == itemAmountRemainderAmount + selected % Row;
        }
    }
}
