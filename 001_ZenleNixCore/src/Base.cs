using System;

namespace ZenleNix.Core
{
	/// <summary>
	/// Base class all Rule classes.
	/// Ensures that each object has a GUID assigned.
	/// Ensures that upon creation of the object, there is one standard DateTime assigned to a 'Created' property of the object.
	/// Also ensures that the modification date == creation date upon the object's creation.
	/// </summary>
	/// <typeparam name="T">T</typeparam>
	[Serializable]
	public class Base<T> : ICloneable
	{
		/// <summary>
		/// A unique reference
		/// </summary>
		public Guid Guid { get; set; }

		private DateTime _Date_Created { get; set; }

		/// <summary>
		/// The creation date; setting it also sets the last modified date.
		/// </summary>
		public DateTime Date_Created
		{
			get
			{
				return this._Date_Created;
			}

			set
			{
				// Only a changed value resets Date_LastModified, so reassigning the same creation
				// date keeps later modifications.
				if ( value != this._Date_Created )
				{
					this._Date_Created = value;
					this.Date_LastModified = this._Date_Created;
				}
			}
		}

		/// <summary>
		/// What it says.
		/// </summary>
		public DateTime Date_LastModified { get; set; }

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		public object Clone()
		{
			// Shallow copy keeps the same Guid and dates, and shares referenced objects; throws if
			// T is not this object's type.
			return (T)this.MemberwiseClone();
		}

		/// <summary>
		/// Sets the last modified date to this instant, now.
		/// </summary>
		public void SetLastModified()
		{
			this.Date_LastModified = DateTime.Now;
		}

		/// <summary>
		/// Use from a super-class constructor.
		/// </summary>
		protected void Init()
		{
			// Goes through the setter so last-modified starts equal to created.
			this.Date_Created = DateTime.Now;
		}

		protected static string EscapedString ( object value, bool valueWillFollow = true )
		{
			// A null value, e.g. an undecided Enabled, gives an empty column
			string s = value == null ? "" : value.ToString();
			// If there is a space or a semicolon, quote the value
			if ( s.IndexOf(' ') >= 0 || s.IndexOf(';') >= 0 )
			{
				// Inner quotes are not escaped, so a value holding '"' yields an ambiguous string.
				s = '"' + s + '"';
			}
			if ( valueWillFollow ) s = s + ";";
			return s;
		}
	}
}
