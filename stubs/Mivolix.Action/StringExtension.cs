// Stand-in for the host program's action SDK. The code's hidden strings go through Decrypt_AES;
// this stand-in decodes nothing and hands the text on unchanged.
namespace Mivolix.Action
{
	public static class StringExtension
	{
		public static string Decrypt_AES(this string text)
		{
			return text;
		}
	}
}
