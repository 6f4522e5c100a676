/*
 * Mirrors AttributeData in native layout: the key becomes a pointer, the value goes into the
 * untagged AttributeDataValueInternal union, and the value's type is kept beside it so Get knows
 * which union member to read.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AttributeDataInternal : IGettable<AttributeData>, ISettable<AttributeData>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_Key;
		private AttributeDataValueInternal m_Value;
		private AttributeType m_ValueTypeToSet_DEPRECATED;

		public void Get(out AttributeData other)
		{
			other = default(AttributeData);
			Utf8String keyExternal;
			Helper.Get(m_Key, out keyExternal);
			other.Key = keyExternal;
			AttributeDataValue valueExternal;
			m_Value.Get(out valueExternal, m_ValueTypeToSet_DEPRECATED, null);
			other.Value = valueExternal;
		}

		public void Set(ref AttributeData other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.Key, ref m_Key);
			Helper.Set(other.Value, ref m_Value);
			// Get passes this tag to m_Value.Get; a value set as Double reads back through
			// DoubleValue only because Double is recorded here.
			m_ValueTypeToSet_DEPRECATED = other.Value.ValueType;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Key);
			Helper.Dispose(ref m_Value);
		}
	}
}
