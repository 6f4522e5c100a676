/*
 * Native union for an attribute value: all four members sit at offset 0, so they share the same
 * bytes and only one is meaningful at a time. Set writes the member matching the managed value's
 * ValueType, and Get reads the member named by the caller's valueTypeToSet, since the union stores
 * no tag of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct AttributeDataValueInternal : IGettable<AttributeDataValue, AttributeType>, ISettable<AttributeDataValue>, IDisposable
	{
		[FieldOffset(0)]
		private Int64 m_AsInt64;
		[FieldOffset(0)]
		private double m_AsDouble;
		/// <summary>
		/// Booleans are held as an int in the union; Helper converts between that int and bool?.
		/// </summary>
		[FieldOffset(0)]
		private int m_AsBool;
		[FieldOffset(0)]
		private IntPtr m_AsUtf8;

		/// <summary>
		/// dynamicArraySizeHint is not read; a valueTypeToSet matching none of the four checks
		/// leaves other as default.
		/// </summary>
		public void Get(out AttributeDataValue other, AttributeType valueTypeToSet, int? dynamicArraySizeHint)
		{
			other = default(AttributeDataValue);
			if (valueTypeToSet == AttributeType.Int64)
			{
				Int64? asInt64External;
				Helper.Get(m_AsInt64, out asInt64External);
				other.Int64Value = asInt64External;
			}

			if (valueTypeToSet == AttributeType.Double)
			{
				double? asDoubleExternal;
				Helper.Get(m_AsDouble, out asDoubleExternal);
				other.DoubleValue = asDoubleExternal;
			}

			if (valueTypeToSet == AttributeType.Boolean)
			{
				bool? asBoolExternal;
				Helper.Get(m_AsBool, out asBoolExternal);
				other.BoolValue = asBoolExternal;
			}

			if (valueTypeToSet == AttributeType.String)
			{
				Utf8String asUtf8External;
				Helper.Get(m_AsUtf8, out asUtf8External);
				other.StringValue = asUtf8External;
			}
		}

		public void Set(ref AttributeDataValue other)
		{
			Dispose();

			if (other.ValueType == AttributeType.Int64)
			{
				Helper.Set(other.Int64Value, ref m_AsInt64);
			}

			if (other.ValueType == AttributeType.Double)
			{
				Helper.Set(other.DoubleValue, ref m_AsDouble);
			}

			if (other.ValueType == AttributeType.Boolean)
			{
				Helper.Set(other.BoolValue, ref m_AsBool);
			}

			if (other.ValueType == AttributeType.String)
			{
				Helper.Set(other.StringValue, ref m_AsUtf8);
			}
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_AsUtf8);
		}
	}
}
