namespace SpreadsheetGear
{
    /// <summary>
    /// One key of a sort: Key is the zero-based offset of the column (or row) within the sorted
    /// range.
    /// </summary>
    public class SortKey
    {
        private int key;
        private SortOrder order;
        private SortDataOption dataOption;

        public SortKey(int key, SortOrder order, SortDataOption dataOption)
        {
            this.key = key;
            this.order = order;
            this.dataOption = dataOption;
        }

        public int Key
        {
            get { return key; }
            set { key = value; }
        }

        public SortOrder Order
        {
            get { return order; }
            set { order = value; }
        }

        public SortDataOption DataOption
        {
            get { return dataOption; }
            set { dataOption = value; }
        }

        /// <summary>
        /// 1 for an ascending key and -1 for a descending one; comparison results are multiplied
        /// by it.
        /// </summary>
        internal int KeySign
        {
            get { return order == SortOrder.Descending ? -1 : 1; }
        }
    }
}
