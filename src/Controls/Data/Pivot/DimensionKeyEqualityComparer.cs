namespace Norvano.VW.RT.Web.Controls.Data.Pivot
{
    using System.Collections.Generic;

    /// <summary>
    /// Class DimensionKeyEqualityComparer
    /// </summary>
    internal sealed class DimensionKeyEqualityComparer : IEqualityComparer<object[]>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns><c>true</c> if the specified objects are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(object[] x, object[] y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            // Assumes neither array is null unless both are the same reference; one null against a
            // non-null array throws.
            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                // Uses each element's own Equals; a null element in x throws.
                if (!x[i].Equals(y[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>A hash code for the current <see cref="object" />.</returns>
        public int GetHashCode(object[] obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // The hash is the length XOR-ed with each element's hash. Order is ignored, so [a,b]
            // and [b,a] hash the same but compare unequal.
            int hashcode = obj.Length;

            for (int i = 0; i < obj.Length; i++)
            {
                hashcode ^= obj[i].GetHashCode();
            }

            return hashcode;
        }
    }
}
