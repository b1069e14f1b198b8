namespace MusicScore
{
	// a Helper class for translating string indexes into MusicXml which are one based into ZERO based indexes
	public static class MusicXmlIndexHelper
	{
		public static int FromMusicXmlIndex(int xmlIndex)
		{
			return xmlIndex - 1;
		}

		public static int ToMusicXmlIndex(int index)
		{
			return index + 1;
		}

		public static string GetXmlStaffIndex(this IStaffIndexable obj)
		{
			// Staff is stored zero-based, so staff 0 is written as "1".
			return ToMusicXmlIndex(obj.Staff).ToString();
		}
	}
}
