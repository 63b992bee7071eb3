namespace Renratix.Util {
	/// <summary>
	/// How an asset bundle is compressed when it is built.
	/// </summary>
	public enum AssetBundleCompression {
		Uncompressed,
		LZMA,
		LZ4,
	}
}
