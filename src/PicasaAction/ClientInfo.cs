namespace PicasaAction
{
	/// <summary>
	/// 등록된 OAuth 클라이언트 정보. 값은 Decrypt_AES()를 거쳐 읽는다.
	/// </summary>
	public static class ClientInfo
	{
		// The registered client's encoded values are not part of this source: empty placeholders.
		public static readonly string ClientId = string.Empty;
		public static readonly string ClientSecret = string.Empty;
	}
}
