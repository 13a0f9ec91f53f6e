/*
 * Constants shared by the action: HTTP verbs, header names and content types, service addresses,
 * Atom names with the new-album template, and settings element names. The addresses are computed
 * once, when the class is first used, so a changed config value takes effect only in a new
 * process. The auth, token, tokeninfo and album feed addresses follow ServiceAddress, and
 * AlbumsMeURI, AlbumIdURI and InsertAlbumURI build on the feed address, so they follow it as well.
 * PicasaScope is a const and is not redirected.
 */
using System;
using System.Configuration;

namespace PicasaAction
{
	/// <summary>
	/// 액션이 사용하는 상수: HTTP 값, 서비스 주소, Atom 이름, 설정 엘리먼트 이름.
	/// </summary>
	public static class Con
	{
		#region HTTP

		public const string Post = "POST";
		public const string Get = "GET";

		public const string GData = "X-GData-Client";
		public const string Mivolix = "Mivolix";
		public const string SLUG = "Slug";
		public const string Authorization = "Authorization";

		public const string Post_ContentType = "application/x-www-form-urlencoded";
		public const string AtomXml = "application/atom+xml";
		public const string Image_jpg = "image/jpeg";
		public const string Image_png = "image/png";
		public const string Image_bmp = "image/bmp";
		public const string Image_tiff = "image/tiff";
		public const string Image_gif = "image/gif";

		#endregion HTTP

		#region ADDRESSES

		/// <summary>
		/// The appSettings key of the host program's config file that, when present, sends every
		/// address below to another server, such as http://127.0.0.1:PORT.
		/// </summary>
		public const string ServiceAddress = "PicasaAction.ServiceAddress";

		public static readonly string AuthenticationURI_OAuth2Auth = Address("https://accounts.google.com/o/oauth2/auth");
		public static readonly string AuthenticationURI_OAuth2Token = Address("https://accounts.google.com/o/oauth2/token");
		public static readonly string TokenInfoURI = Address("https://www.googleapis.com/oauth2/v1/tokeninfo?access_token=");
		public static readonly string AlbumFeedURI = Address("https://picasaweb.google.com/data/feed/api/user/default");
		/// <summary>
		/// With no override this is ".../data/feed/api/user/default?kind=album&amp;access_token=",
		/// ending in "=" so that a token can be appended.
		/// </summary>
		public static readonly string AlbumsMeURI = AlbumFeedURI + "?kind=album&access_token=";
		public static readonly string AlbumIdURI = AlbumFeedURI + "/albumid/";
		public static readonly string InsertAlbumURI = AlbumIdURI + "default";
		public const string PicasaScope = "https://picasaweb.google.com/data/";

		/// <summary>
		/// Google's address, or its path and query on the server that ServiceAddress names.
		/// </summary>
		private static string Address(string google)
		{
			// A missing key gives null, which is treated the same as an empty value.
			string server = ConfigurationManager.AppSettings[ServiceAddress];
			if (string.IsNullOrEmpty(server))
			{
				return google;
			}
			return server.TrimEnd('/') + new Uri(google).PathAndQuery;
		}

		#endregion ADDRESSES

		#region ATOM

		public const string Entry = "entry";
		public const string Category = "category";
		public const string Term = "term";
		/// <summary>
		/// The category term that marks an Atom entry as an album; InsertAlbum embeds it in the new
		/// entry.
		/// </summary>
		public const string Album = "http://schemas.google.com/photos/2007#album";
		public const string GphotoType = "gphoto:albumType";
		public const string Default = "Default";
		public const string Title = "title";
		public const string GphotoId = "gphoto:id";

		/// <summary>
		/// 새 앨범의 Atom 엔트리. {0}은 앨범 제목.
		/// </summary>
		public const string InsertAlbum = "<entry xmlns='http://www.w3.org/2005/Atom' xmlns:gphoto='http://schemas.google.com/photos/2007'>"
			+ "<title type='text'>{0}</title><gphoto:access>private</gphoto:access>"
			+ "<category scheme='http://schemas.google.com/g/2005#kind' term='" + Album + "'/></entry>";

		#endregion ATOM

		#region SETTINGS

		/// <summary>
		/// Names used in the settings XML; the test round trip shows every value surviving Save and
		/// XmlSerializer, with the token values not written as plain text.
		/// </summary>
		public const string IPicasaAction = "PicasaAction";
		public const string Version = "Version";
		public const string Name = "Name";
		public const string Id = "Id";
		public const string AccessToken = "AccessToken";
		public const string RefreshToken = "RefreshToken";
		public const string TokenType = "TokenType";
		public const string FolderID = "FolderID";
		public const string AlbumId = "AlbumId";
		public const string AlbumName = "AlbumName";
		public const string ImageSize = "ImageSize";

		public const string TypeId = "5b0f3c8e-2d6a-4e51-9a7c-3f1e8d2b6c40";
		/// <summary>
		/// The tests expect a folder named dc32 plus the process id under the temp path to be gone
		/// once DoAction returns.
		/// </summary>
		public const string dc32 = "dc32";

		#endregion SETTINGS
	}
}
