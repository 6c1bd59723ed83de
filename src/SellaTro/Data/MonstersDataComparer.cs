/*
 * Orders monster records for sorting, using a sort type and a direction fixed at construction.
 * Compare settles nulls first, then picks one field comparison from the sort type. Every result
 * passes through _ApplySortDirection, so descending order is the negated ascending one.
 */
using System.Collections.Generic;

namespace SellaTro.Data
{
    public class MonstersDataComparer : IComparer<DS_MonstersJSON.DS_MonsterData>
    {
        private readonly bool _SortAscending;
        /// <summary>
        /// 1 sorts by Name, 2 by CR_Int, 3 by Type and 4 by Category; any other value falls back to
        /// Name.
        /// </summary>
        private readonly int _SortType;

        public MonstersDataComparer(bool sortAscending, int sortType)
        {
            _SortAscending = sortAscending;
            _SortType = sortType;
        }

        public int Compare(DS_MonstersJSON.DS_MonsterData x, DS_MonstersJSON.DS_MonsterData y)
        {
            // Nulls sort before any record when ascending; descending flips this, so nulls come
            // last.
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return _ApplySortDirection(-1);
            }
            if (y == null)
            {
                return _ApplySortDirection(1);
            }

            if (_SortType == 1)
            {
                return _ApplySortDirection(_SortByName(x, y));
            }
            else if (_SortType == 2)
            {
                return _ApplySortDirection(_SortByCR(x, y));
            }
            else if (_SortType == 3)
            {
                return _ApplySortDirection(_SortByType(x, y));
            }
            else if (_SortType == 4)
            {
                return _ApplySortDirection(_SortByCategory(x, y));
            }
            else
            {
                return _ApplySortDirection(_SortByName(x, y));
            }
        }

        private int _SortByName(DS_MonstersJSON.DS_MonsterData x, DS_MonstersJSON.DS_MonsterData y)
        {
            // String.CompareTo is culture-sensitive; a null Name on x throws, while a null Name on
            // y alone sorts y first.
            int result = x.Name.CompareTo(y.Name);
            if (result != 0)
            {
                return result;
            }
            return x.Name.CompareTo(y.Name);
        }

        private int _SortByCR(DS_MonstersJSON.DS_MonsterData x, DS_MonstersJSON.DS_MonsterData y)
        {
            // Compares the float copy, so records that were neither loaded nor given a CR_Int all
            // tie at 0.
            int result = x.CR_Int.CompareTo(y.CR_Int);
            if (result != 0)
            {
                return result;
            }
            return x.CR_Int.CompareTo(y.CR_Int);
        }

        private int _SortByType(DS_MonstersJSON.DS_MonsterData x, DS_MonstersJSON.DS_MonsterData y)
        {
            int result = x.Type.CompareTo(y.Type);
            if (result != 0)
            {
                return result;
            }
            return x.Type.CompareTo(y.Type);
        }

        private int _SortByCategory(DS_MonstersJSON.DS_MonsterData x, DS_MonstersJSON.DS_MonsterData y)
        {
            int result = x.Category.CompareTo(y.Category);
            if (result != 0)
            {
                return result;
            }
            return x.Category.CompareTo(y.Category);
        }

        private int _ApplySortDirection(int result)
        {
            // Example: in descending order a comparison result of -1 becomes 1, putting x after y.
            return (_SortAscending) ? result : (result * -1);
        }
    }
}
