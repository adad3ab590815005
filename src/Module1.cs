namespace ab2
{
	/// <summary>
	/// The archive entry decoder that FileArchiverAb2 calls.
	/// </summary>
	public static class Module1
	{
		/// <summary>
		/// The archive entry decoder, handed the entry's bytes, their count and the entry's enc value.
		/// </summary>
		public static void fk(byte[] data, uint size, short enc)
		{
			// Decodes nothing: the project does not rebuild a decoder, so entries stay as stored.
		}
	}
}
