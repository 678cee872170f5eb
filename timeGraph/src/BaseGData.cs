/*
 * Holds one timestamped value and makes equality, hashing and ordering depend on the timestamp
 * alone, so two points at the same instant count as equal and sort together whatever their values.
 */
using System;

namespace Force.yarTemp.timeGraph
{
    public class BaseGData<T> : IEquatable<BaseGData<T>>, IComparable<BaseGData<T>>
    {
        public DateTime Date;
        public T Value;

        public bool Equals(BaseGData<T> other)
        {
            if (other == null)
            {
                return false;
            }
            return Date.Equals(other.Date);
        }

        public int CompareTo(BaseGData<T> other)
        {
            return Date.CompareTo(other.Date);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a GData never equals a plain BaseGData<double>
            // that has the same date.
            if (obj.GetType() != GetType()) return false;
            return Equals((BaseGData<T>)obj);
        }

        public override int GetHashCode()
        {
            return Date.GetHashCode();
        }

        public BaseGData(DateTime date, T value)
        {
            Date = date;
            Value = value;
        }

        /// <summary>
        /// Stamps the point with the current UTC time.
        /// </summary>
        public BaseGData(T value)
            : this(DateTime.UtcNow, value)
        {
            
        }
    }
}
