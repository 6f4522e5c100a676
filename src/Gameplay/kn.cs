/*
 * Groups plain data declarations in three namespaces: a ten-bit flags enum, a struct of color and
 * byte arrays with size fields, and several numbered enums.
 */
using System;
using Microsoft.Xna.Framework;

namespace Gameplay
{
	/// <summary>
	/// With [Flags], ToString lists the set bits, so BitOne | BitFour (value 5) prints "BitOne,
	/// BitFour".
	/// </summary>
	[Flags]
	internal enum PixelFlags
	{
		None = 0,
		BitOne = 1,
		BitTwo = 2,
		BitFour = 4,
		BitEight = 8,
		BitSixteen = 0x10,
		BitThirtyTwo = 0x20,
		BitSixtyFour = 0x40,
		BitOneTwentyEight = 0x80,
		BitTwoFiftySix = 0x100,
		BitFiveTwelve = 0x200
	}
	/// <summary>
	/// A mutable struct: copying it shares the Colors and Bytes arrays but duplicates the int
	/// fields.
	/// </summary>
	internal struct ColorBuffer
	{
		public Color[] Colors;

		public int Count;

		public int Offset;

		public int Width;

		public int Height;

		public int Depth;

		public int Padding;

		public byte[] Bytes;
	}
}

namespace Boss
{
	internal enum Level
	{
		/// <summary>
		/// Unset is -1, below Zero, while default(Level) is Zero rather than Unset.
		/// </summary>
		Unset = -1,
		Zero,
		One,
		Two,
		Three,
		Four,
		Five,
		Six,
		Seven,
		Eight,
		Nine
	}
	internal enum ProgressStage
	{
		Step0 = 0,
		Step1,
		Step2,
		Step3,
		Step4,
		Step5,
		Step6,
		Step7,
		Step8,
		Step9,
		Step10,
		Step11,
		Step12
	}
	internal enum OptionMode
	{
		Mode0 = 0,
		Mode1,
		Mode2,
		Mode3
	}
	public enum ResultCode
	{
		Code0 = 0,
		Code1,
		Code2,
		Code3,
		Code4,
		Code5,
		Code6,
		Code7,
		Code8,
		Code9,
		Code10
	}
}

namespace Game.Ui
{
	internal enum Variant
	{
		Option0 = 0,
		Option1,
		Option2,
		Option3,
		Option4,
		Option5,
		Option6,
		Option7
	}
	internal enum Selection
	{
		Choice0 = 0,
		Choice1,
		Choice2,
		Choice3,
		Choice4,
		Choice5,
		Choice6,
		Choice7,
		Choice8,
		Choice9,
		Choice10,
		Choice11,
		Choice12,
		Choice13,
		Choice14,
		Choice15,
		Choice16,
		Choice17
	}
	public enum Kind
	{
		Kind0 = 0,
		Kind1,
		Kind2,
		Kind3
	}
}
