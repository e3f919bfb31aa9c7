using System;
using System.Linq;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace QuataTro.CyleTia.Api
{
	/// <summary>
	/// Represents a date and time, which is required to be in UTC time zone.
	/// </summary>
	public struct DateTimeUtc : IComparable, IComparable<DateTimeUtc>, IXmlSerializable, IFormattable
	{
		/// <summary>
		/// Converts a DateTime value to a value of DateTimeUtc type.
		/// </summary>
		/// <param name="value">DateTime value to convert.</param>
		/// <returns>Converted value.</returns>
		/// <exception cref="System.ArgumentException">Thrown when the specified <paramref name="value"/> is not UTC datetime.</exception>
		public static explicit operator DateTimeUtc(DateTime value)
		{
			// Only Kind Utc is accepted. Local and Unspecified values throw instead of being
			// converted, so callers must call ToUniversalTime first.
			if (value.Kind != DateTimeKind.Utc)
			{
				throw new ArgumentException("UTC date required");
			}
			return new DateTimeUtc(value);
		}

		/// <summary>
		/// Converts a DateTimeUtc value to a value of DateTime type.
		/// </summary>
		/// <param name="value">DateTimeUtc value to convert.</param>
		/// <returns>Converted value.</returns>
		public static explicit operator DateTime(DateTimeUtc value)
		{
			return value._value;
		}

		/// <summary>
		/// Gets a value that represents 0 DateTimeUtc.
		/// </summary>
		public static readonly DateTimeUtc MinValue = new DateTimeUtc(0L);

		/// <summary>
		/// Determines whether two <see cref="DateTimeUtc"/> instances are equal.
		/// </summary>
		/// <returns>
		/// true if t1 has the same value as t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator ==(DateTimeUtc v1, DateTimeUtc v2)
		{
			return v1.Equals(v2);
		}

		/// <summary>
		/// Determines whether two <see cref="DateTimeUtc"/> instances are not equal.
		/// </summary>
		/// <returns>
		/// true if t1 is a different value from t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator !=(DateTimeUtc v1, DateTimeUtc v2)
		{
			return !v1.Equals(v2);
		}

		/// <summary>
		/// Determines whether one specified <see cref="DateTimeUtc"/> is less than another specified <see cref="DateTimeUtc"/>. 
		/// </summary>
		/// <returns>
		/// true if t1 is less than t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator <(DateTimeUtc v1, DateTimeUtc v2)
		{
			// Ordering compares only the wrapped ticks; Kind plays no part.
			return v1._value < v2._value;
		}

		/// <summary>
		/// Determines whether one specified <see cref="DateTimeUtc"/> is less than or equal to another specified <see cref="DateTimeUtc"/>.
		/// </summary>
		/// <returns>
		/// true if t1 is less than or equal to t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator <=(DateTimeUtc v1, DateTimeUtc v2)
		{
			return v1._value <= v2._value;
		}

		/// <summary>
		/// Determines whether one specified <see cref="DateTimeUtc"/> is greater than another specified <see cref="DateTimeUtc"/>.
		/// </summary>
		/// <returns>
		/// true if t1 is greater than t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator >(DateTimeUtc v1, DateTimeUtc v2)
		{
			return v1._value > v2._value;
		}

		/// <summary>
		/// Determines whether one specified <see cref="DateTimeUtc"/> is greater than or equal to another specified <see cref="DateTimeUtc"/>.
		/// </summary>
		/// <returns>
		/// true if t1 is greater than or equal to t2; otherwise, false.
		/// </returns>
		/// <param name="v1">The first DateTimeUtc to compare. </param>
		/// <param name="v2">The second DateTimeUtc to compare. </param>
		public static bool operator >=(DateTimeUtc v1, DateTimeUtc v2)
		{
			return v1._value >= v2._value;
		}

		/// <summary>
		/// Creates new DateTimeUtc structure with the current date and time.
		/// </summary>
		/// <returns>A DateTimeUtc structure with the value of the current system date and time.</returns>
		public static DateTimeUtc Now()
		{
			// UtcNow already has Kind Utc, so the private constructor can skip the check.
			return new DateTimeUtc(DateTime.UtcNow);
		}

		/// <summary>
		/// Subtracts the specified DateTimeUtc from another DateTimeUtc and returns the difference as a new TimeSpan.
		/// </summary>
		/// <returns>A new TimeSpan object that represents the difference between the two DateTimes, that is, the value of the left operand minus the value of the right operand.</returns>
		/// <param name="v1">The date to subtract from.</param>
		/// <param name="v2">The date to subtract.</param>
		public static TimeSpan operator -(DateTimeUtc v1, DateTimeUtc v2)
		{
			// This resolves to the Subtract(DateTimeUtc) overload. For example, 0001-01-02 minus
			// MinValue is one day, or 864,000,000,000 ticks.
			return v1.Subtract(v2);
		}

		/// <summary>
		/// Initializes a new instance of the DateTimeUtc structure with the given UTC datetime value.
		/// </summary>
		/// <param name="value">UTC datetime value.</param>
		private DateTimeUtc(DateTime value)
		{
			// Kind is not checked here. Every caller in this struct passes a value that is already
			// Utc or derived from one, and DateTime.Add and Subtract keep the Kind.
			this._value = value;
		}

		/// <summary>
		/// Gets a value indicating whether this instance does not contain any valid datetime value.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance does not contain any valid datetime; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsEmpty
		{
			get
			{
				// Any value in year 0001 counts as empty, not just tick 0, so a value one hour
				// after MinValue is also empty.
				return _value.Year <= 1;
			}
		}

		/// <summary>
		/// Initializes a new instance of the DateTimeUtc structure with the specified number of ticks.
		/// </summary>
		/// <param name="ticks">Ticks since midnight, January 1, 0001.</param>
		public DateTimeUtc(long ticks)
		{
			// Ticks outside 0 to DateTime.MaxValue.Ticks throw ArgumentOutOfRangeException.
			this._value = new DateTime(ticks, DateTimeKind.Utc);
		}

		/// <summary>
		/// Gets the number of ticks that have elapsed since midnight, January 1, 0001.
		/// </summary>
		/// <value>Ticks since midnight, January 1, 0001.</value>
		public long Ticks
		{
			get
			{
				return this._value.Ticks;
			}
		}

		/// <summary>
		/// Converts the value of the current DateTimeUtc to a local time.
		/// </summary>
		/// <value>A DateTime that represents the local time.</value>
		public DateTime LocalTime
		{
			get
			{
				// The result has Kind Local and depends on the machine's time zone. It cannot pass
				// back through the explicit operator without ToUniversalTime.
				return _value.ToLocalTime();
			}
		}

		/// <summary>
		/// Returns a new DateTimeUtc that adds the value of the specified TimeSpan to the value of this instance.
		/// </summary>
		/// <param name="ts">A positive or negative time value.</param>
		/// <returns>An object whose value is the sum of the date and time represented by the current System.DateTime object and the time interval represented by value.</returns>
		public DateTimeUtc Add(TimeSpan ts)
		{
			// Throws ArgumentOutOfRangeException if the sum falls outside the DateTime range.
			return new DateTimeUtc(this._value.Add(ts));
		}

		/// <summary>
		/// Returns a new DateTimeUtc that subtracts the specified duration from the value of this instance.
		/// </summary>
		/// <param name="ts">An interval to subtract.</param>
		/// <returns>An object that is equal to the date and time represented by the current instance, minus the time interval represented by value.</returns>
		public DateTimeUtc Subtract(TimeSpan ts)
		{
			return new DateTimeUtc(this._value.Subtract(ts));
		}

		/// <summary>
		/// Subtracts the specified DateTimeUtc value from this instance and returns a new TimeSpan.
		/// </summary>
		/// <param name="dt">A DateTimeUtc instance.</param>
		/// <returns>A TimeSpan interval.</returns>
		public TimeSpan Subtract(DateTimeUtc dt)
		{
			return this._value.Subtract(dt._value);
		}

		/// <summary>
		/// Determines whether the specified DateTimeUtc or UTC System.DateTime object is equal to the current DateTimeUtc object.
		/// </summary>
		/// <param name="obj">The object to compare to the current DateTimeUtc instance.</param>
		/// <returns>true if the value parameter represents the same instant as the current DateTimeUtc.</returns>
		public override bool Equals(object obj)
		{
			// A DateTime is equal only if its Kind is Utc and its ticks match, so a Local value
			// with the same ticks is not equal. Any other type, including null, gives false.
			if (obj is DateTimeUtc)
			{
				return _value.Equals(((DateTimeUtc)obj)._value);
			}
			if (obj is DateTime)
			{
				var dt = (DateTime)obj;
				if (dt.Kind == DateTimeKind.Utc)
				{
					return dt.Equals(_value);
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the hash code for this DateTime instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		/// <summary>
		/// Converts the value of the current DateTime object to its equivalent string representation.
		/// </summary>
		/// <returns>A string that represents the date and time by using formatting conventions of the invariant culture.</returns>
		public override string ToString()
		{
			return _value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts the value of the current DateTimeUtc object to its equivalent string representation using the specified format.
		/// </summary>
		public string ToString(string format)
		{
			// This overload uses the current culture, unlike ToString(), so its output can differ
			// between machines.
			return _value.ToString(format);
		}

		/// <summary>
		/// Converts the value of the current DateTimeUtc object to its equivalent string representation using the specified format and provider.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			return _value.ToString(format, formatProvider);
		}

		/// <summary>
		/// Compares the value of this instance to a specified object could be either DateTimeUtc or Datetime and returns an integer that indicates whether this instance is earlier than, the same as, or later than the specified object.
		/// </summary>
		/// <param name="obj">The object to compare to the current instance.</param>
		/// <returns>An integer that indicates the relationship of this instance to value.</returns>
		/// <exception cref="ArgumentException">Thrown when the argument is a Datetime that it isn't based on UTC.</exception>
		public int CompareTo(object obj)
		{
			// The value is unwrapped so that DateTime.CompareTo can handle it. A null argument
			// returns 1, and types other than DateTime throw ArgumentException from
			// DateTime.CompareTo.
			if (obj is DateTimeUtc)
			{
				obj = ((DateTimeUtc)obj)._value;
			}
			else if (obj is DateTime && ((DateTime)obj).Kind != DateTimeKind.Utc)
			{
				throw new ArgumentException("Can not compare when supplied argument is not an Utc time");
			}
			return _value.CompareTo(obj);
		}

		/// <summary>
		/// Compares the value of this instance to another instance of DateTimeUtc and returns an integer that indicates whether this instance is earlier than, the same as, or later than.
		/// </summary>
		/// <param name="other">The instance to compare to the current instance.</param>
		/// <returns>An integer that indicates the relationship of this instance to value.</returns>
		public int CompareTo(DateTimeUtc other)
		{
			return this._value.CompareTo(other._value);
		}

		/// <summary>
		/// XML serialization does not read this field directly; ReadXml and WriteXml carry it as a
		/// tick count.
		/// </summary>
		[NonSerialized]
		private DateTime _value;

		//
		// Xml Serialization
		//

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			// Null is the expected return value for IXmlSerializable implementations.
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Reads the element and moves past its end tag. The content is a decimal tick count as
			// written by WriteXml, and long.Parse throws FormatException on anything else.
			var node = reader.ReadElementContentAsString();
			if (!string.IsNullOrEmpty(node))
			{
				long ticks = long.Parse(node);
				_value = new DateTime(ticks, DateTimeKind.Utc);
			}
			else
			{
				// An empty element becomes MinValue, so it reads back as IsEmpty.
				_value = MinValue._value;
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Only ticks are written, with no offset, because the value is always UTC. For
			// example, MinValue writes "0" and a value one day later writes "864000000000".
			writer.WriteString(Ticks.ToString());
		}
	}

}
