namespace Epic.OnlineServices.Ecom
{
	public struct KeyImageInfo
	{
		/// <summary>Image type like thumbnail, featured, ...</summary>
		public Utf8String Type { get; set; }

		/// <summary>URL for the image</summary>
		public Utf8String Url { get; set; }

		/// <summary>Width of the image</summary>
		public uint Width { get; set; }

		/// <summary>Height of the image</summary>
		public uint Height { get; set; }
	}

	/// <summary>
	/// Both strings are converted during Get; the width and height are plain values copied as they
	/// are.
	/// </summary>
	internal struct KeyImageInfoInternal : IGettable<KeyImageInfo>
	{
		private int m_ApiVersion;
		private System.IntPtr m_Type;
		private System.IntPtr m_Url;
		private uint m_Width;
		private uint m_Height;

		public void Get(out KeyImageInfo output)
		{
			output = new KeyImageInfo();
			Utf8String funcResultType;
			// Type and Url are read into managed strings now rather than held as native pointers.
			Helper.Get(m_Type, out funcResultType);
			output.Type = funcResultType;
			Utf8String funcResultUrl;
			Helper.Get(m_Url, out funcResultUrl);
			output.Url = funcResultUrl;
			output.Width = m_Width;
			output.Height = m_Height;
		}
	}
}
