/*
 * Holds one archive entry's offset, size and enc value from the table.
 */
namespace ab2
{
	internal class InnerAb2FileInfo
	{
		public uint m_offset;
		public uint m_size;
		public short m_enc_len;

		public InnerAb2FileInfo(uint offset, uint size, short enc)
		{
			this.m_offset = offset;
			this.m_size = size;
			this.m_enc_len = enc;
		}
	}
}
