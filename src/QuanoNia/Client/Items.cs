/*
 * Presents an array of Item objects through the index-and-count IVector interface used by COM
 * callers.
 */
using QuanoNia.COM;

namespace QuanoNia.Client
{
    public class Items : IVector
    {
        #region < <members> >

        private Item[] m_Items;

        #endregion

        #region < <properties> >

        /// <summary>
        /// Setting stores the caller's array itself, so later changes to that array show through
        /// GetAt and Count.
        /// </summary>
        public Item[] VItems
        {
            get
            {
                return m_Items;
            }
            set
            {
                m_Items = value;
            }
        }

        #endregion

        #region < <IMPLEMENTATION : IVector> >

        /// <summary>
        /// Gets at.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public object GetAt(int index)
        {
            // Indexes the array directly: an index outside 0..Count-1 throws
            // IndexOutOfRangeException, and a null VItems throws NullReferenceException, here and
            // in Count.
            return m_Items[index];
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return m_Items.Length;
            }
        }

        #endregion
    }
}
