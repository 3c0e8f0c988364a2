/*
 * Treats two Revit categories as equal when their element ids match, with any null argument
 * counting as unequal, and hashes by the id's integer value.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    internal class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            if (x == null || y == null) return false;
            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(Category obj)
        {
            return obj.Id.IntegerValue;
        }
    }
}
