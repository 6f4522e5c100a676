/*
 * Holds one presence record as a key and a value, both Utf8String. The Value setter writes
 * this.value because its parameter shadows the field. DataRecordInternal converts records in both
 * directions.
 */
namespace Epic.OnlineServices.Presence
{
	public struct DataRecord
	{
		private Utf8String key;

		private Utf8String value;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String Key()
		{
			return key;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Key(Utf8String value)
		{
			key = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Utf8String Value()
		{
			return this.value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Value(Utf8String value)
		{
			this.value = value;
		}
	}
}
