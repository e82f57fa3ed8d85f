    /// <summary>
    /// Treats a fixed-size grid as wrapping on both axes: coordinates are reduced modulo the size
    /// before reaching the inner IndexedMultiArray, so any integer coordinate lands on a cell.
    /// </summary>
    public class WrappedMultiArray<T>
    {
        IndexedMultiArray<T> items;

        int width;
        int height;

        public WrappedMultiArray(int width, int height)
        {
            this.width = width;
            this.height = height;

            items = new IndexedMultiArray<T>(width, height);
        }

        public void SetItemAt(int x, int y, T item)
        {
            x = WrapNumber(x, width);
            y = WrapNumber(y, height);

            items.SetItemAt(x, y, item);
        }

        public T GetItemAt(int x, int y)
        {
            x = WrapNumber(x, width);
            y = WrapNumber(y, height);
            return items.GetItemAt(x, y);
        }

        /// <summary>
        /// C# % keeps the dividend's sign, hence the added maximum. With maximum 10: 12 gives 2, -3
        /// gives (10 + -3) % 10 = 7, and -10 gives 0.
        /// </summary>
        public static int WrapNumber(int number, int maximum)
        {

            int wrapped = number;
            if (number >= maximum)
            {
                wrapped = number % maximum;
            }
            else if (number < 0)
            {
                wrapped = (maximum + (number % maximum)) % maximum;
            }
            return wrapped;
        }
    }
