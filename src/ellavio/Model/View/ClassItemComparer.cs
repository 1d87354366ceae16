/*
 * Lets LINQ set operations such as Distinct treat two ClassItem objects as equal when their id
 * matches, whatever their other fields hold.
 */
using System.Collections.Generic;

namespace ellavio.Model.View
{
    /// <summary>
    /// 频道比较（按ID）
    /// </summary>
    public class ClassItemComparer : IEqualityComparer<ClassItem>
    {
        public bool Equals(ClassItem x, ClassItem y)
        {
            if (ReferenceEquals(x, y))
                return true;
            // Two nulls already returned true above; one null against a value is unequal.
            if (x == null || y == null)
                return false;
            return x.id == y.id;
        }

        public int GetHashCode(ClassItem obj)
        {
            // A null item hashes to 0.
            return obj == null ? 0 : obj.id.GetHashCode();
        }
    }
}
