/*
 * Holds one lobby attribute value as a tagged choice among Int64, double, bool and UTF-8 string.
 * Each setter stores its value and switches m_ValueType, and each getter returns null unless the
 * tag matches its kind, so only the most recently set kind is visible. The implicit operators
 * build a value from a plain literal by going through those same setters.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	public struct AttributeDataValue
	{
		private Int64? m_AsInt64;
		private double? m_AsDouble;
		private bool? m_AsBool;
		private Utf8String m_AsUtf8;
		/// <summary>
		/// Written only by the setters; a default struct keeps default(AttributeType) until one of
		/// them runs.
		/// </summary>
		private AttributeType m_ValueType;

		public Int64? Int64Value
		{
			get
			{
				if (m_ValueType == AttributeType.Int64)
				{
					return m_AsInt64;
				}

				return null;
			}

			// Setting null still sets the tag, so ValueType becomes Int64 while Int64Value returns
			// null.
			set
			{
				m_AsInt64 = value;
				m_ValueType = AttributeType.Int64;
			}
		}

		public double? DoubleValue
		{
			get
			{
				if (m_ValueType == AttributeType.Double)
				{
					return m_AsDouble;
				}

				return null;
			}

			set
			{
				m_AsDouble = value;
				m_ValueType = AttributeType.Double;
			}
		}

		public bool? BoolValue
		{
			get
			{
				if (m_ValueType == AttributeType.Boolean)
				{
					return m_AsBool;
				}

				return null;
			}

			set
			{
				m_AsBool = value;
				m_ValueType = AttributeType.Boolean;
			}
		}

		public Utf8String StringValue
		{
			get
			{
				if (m_ValueType == AttributeType.String)
				{
					return m_AsUtf8;
				}

				return null;
			}

			set
			{
				m_AsUtf8 = value;
				m_ValueType = AttributeType.String;
			}
		}

		public AttributeType ValueType
		{
			get
			{
				return m_ValueType;
			}
		}

		/// <summary>
		/// Example: AttributeDataValue v = (Int64?)5 gives ValueType Int64 and Int64Value 5, while
		/// DoubleValue, BoolValue and StringValue all return null.
		/// </summary>
		public static implicit operator AttributeDataValue(Int64? value)
		{
			var result = new AttributeDataValue();
			result.Int64Value = value;
			return result;
		}

		public static implicit operator AttributeDataValue(double? value)
		{
			var result = new AttributeDataValue();
			result.DoubleValue = value;
			return result;
		}

		public static implicit operator AttributeDataValue(bool? value)
		{
			var result = new AttributeDataValue();
			result.BoolValue = value;
			return result;
		}

		public static implicit operator AttributeDataValue(Utf8String value)
		{
			var result = new AttributeDataValue();
			result.StringValue = value;
			return result;
		}

		/// <summary>
		/// Goes through the conversion from string to Utf8String, then tags the value as String.
		/// </summary>
		public static implicit operator AttributeDataValue(string value)
		{
			var result = new AttributeDataValue();
			result.StringValue = value;
			return result;
		}
	}
}
