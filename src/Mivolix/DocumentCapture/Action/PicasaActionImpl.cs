/*
 * Uploads queued image files to a web photo album over HTTP, using OAuth 2 tokens and keeping its
 * settings as XML. DoAction drives a run: CanLogin checks or refreshes the access token, a
 * separate STA thread shows the sign-in dialog if that fails, CheckAlbum finds or creates the
 * target album, and each file is shrunk if needed and sent by Upload. AccessToken, RefreshToken
 * and TokenType are shared state written by Authenticate, RefreshAccessToken and ReadXml and read
 * by the upload, album and token requests. Resized copies go to a per-process temp folder that
 * DoAction deletes at the end.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

using LitJson;

using Mivolix.Action;
using PicasaAction;
using PicasaAction.Properties;

namespace Mivolix.DocumentCapture.Action
{
	/// <summary>
	/// Picasa 웹 앨범을 사용하는 액션 구현체.
	/// </summary>
	/// <remarks>
	/// Settings are stored as XML through IXmlSerializable, and the access and refresh tokens are
	/// written in encoded form. An empty AccessToken makes DoAction run the sign-in dialog before
	/// any upload.
	/// </remarks>
	[XmlRoot("PicasaAction")]
	public class PicasaActionImpl : IAction, IXmlSerializable
	{
		#region FIELDS

		/// <summary>
		/// Set by Cancel and checked before each file in DoAction; DoAction resets it at the start,
		/// so a Cancel made before the run has no effect.
		/// </summary>
		private bool m_Canceled;
		private ImageSize m_ImageSize;
		private string m_AlbumName;
		private string m_AlbumId;
		/// <summary>
		/// Empty means signed out: CanLogin returns false and DoAction then shows the sign-in
		/// dialog.
		/// </summary>
		private string m_AccessToken;
		private string m_RefreshToken;
		/// <summary>
		/// Prefix of the Authorization header value, joined to AccessToken with one space.
		/// </summary>
		private string m_TokenType;
		private string m_Folder;
		private Guid m_Id;
		private string m_Name;
		/// <summary>
		/// Queued by AddFile and walked in order by DoAction; DoAction does not clear it.
		/// </summary>
		private List<IFileInfo> m_FileList = new List<IFileInfo>();

		#endregion FIELDS

		#region PROPERTIES

		/// <summary>
		/// 이미지 크기.
		/// </summary>
		public ImageSize ImageSize
		{
			get { return m_ImageSize; }
			set { m_ImageSize = value; }
		}

		/// <summary>
		/// 저장할 앨범이름
		/// </summary>
		public string AlbumName
		{
			get { return m_AlbumName; }
			set { m_AlbumName = value; }
		}

		/// <summary>
		/// 저장할 앨범 식별자
		/// </summary>
		public string AlbumId
		{
			get { return m_AlbumId; }
			set { m_AlbumId = value; }
		}

		/// <summary>
		/// Access Token 
		/// </summary>
		public string AccessToken
		{
			get { return m_AccessToken; }
			set { m_AccessToken = value; }
		}

		/// <summary>
		/// Refresh Token
		/// </summary>
		public string RefreshToken
		{
			get { return m_RefreshToken; }
			set { m_RefreshToken = value; }
		}

		public string TokenType
		{
			//Bearer
			get { return m_TokenType; }
			set { m_TokenType = value; }
		}

		/// <summary>
		/// 임시저장 폴더
		/// </summary>
		public string Folder
		{
			get { return m_Folder; }
			set { m_Folder = value; }
		}

		#endregion PROPERTIES

		#region Construction

		/// <summary>
		/// 생성자.
		/// 액션 ID를 생성한다.
		/// </summary>
		public PicasaActionImpl()
		{
			// A new action gets a fresh identity and the 2048 limit; token and album fields start
			// empty rather than null so the IsNullOrEmpty checks and header concatenation work.
			Id = Guid.NewGuid();
			ImageSize = ImageSize.Size_2048;

			TokenType = string.Empty;
			RefreshToken = string.Empty;
			AccessToken = string.Empty;
			AlbumId = string.Empty;
			AlbumName = string.Empty;
		}

		/// <summary>
		/// Copies identity, tokens, album and size; Folder is not copied and the file list starts
		/// empty from its field initializer.
		/// </summary>
		public PicasaActionImpl(PicasaActionImpl action)
		{
			Name = action.Name;
			Id = action.Id;

			AccessToken = action.AccessToken;
			RefreshToken = action.RefreshToken;
			TokenType = action.TokenType;

			AlbumId = action.AlbumId;
			AlbumName = action.AlbumName;

			ImageSize = action.ImageSize;

		}
		#endregion CONSTRUCTOR

		#region PUBLIC_METHOD

		/// <summary>
		/// Builds a request with keep-alive, a fixed content length instead of chunking, no Expect:
		/// 100-continue handshake, and the Con.GData header; callers add authorization and content
		/// type.
		/// </summary>
		public static HttpWebRequest MakeRequest(string method, string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.KeepAlive = true;
			request.SendChunked = false;
			request.ServicePoint.Expect100Continue = false;
			request.Headers.Add(Con.GData, Con.Mivolix);
			return request;
		}


		/// <summary>
		/// Posts one file's bytes as the raw body, to the album given by AlbumId or to
		/// Con.InsertAlbumURI when AlbumId is empty. The Con.SLUG header carries the escaped file
		/// name, and an extension GetContentType does not know gives an empty content type. HTTP
		/// and IO errors propagate to DoAction.
		/// </summary>
		public void Upload(string fileName)
		{
			HttpWebRequest httpWebRequest = null;

			if (!string.IsNullOrEmpty(AlbumId))
			{
				httpWebRequest = MakeRequest(Con.Post, Con.AlbumIdURI + AlbumId);
			}
			else
			{
				httpWebRequest = MakeRequest(Con.Post, Con.InsertAlbumURI);
			}

			// Uses the system default proxy, which MakeRequest does not set.
			httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
			httpWebRequest.Headers.Add(Con.SLUG, Uri.EscapeUriString(Path.GetFileName(fileName)));
			httpWebRequest.ContentType = GetContentType(Path.GetExtension(fileName));

			// Chunking is off, so this length has to match the bytes written below.
			httpWebRequest.ContentLength = new FileInfo(fileName).Length;
			httpWebRequest.Headers.Add(Con.Authorization, TokenType + " " + AccessToken);

			// FileShare.ReadWrite lets the file be opened even while another process still has it
			// open for writing.
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] bytes = new byte[fileStream.Length];
				fileStream.Read(bytes, 0, (int)fileStream.Length);
				using (Stream stream = httpWebRequest.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
					// GetResponse sends the request and throws on an error status; the empty using
					// only disposes the response.
					using (httpWebRequest.GetResponse())
					{
					}
				}
			}
		}
		/// <summary>
		/// 로그인 가능한지 상태 확인
		/// </summary>
		/// <returns>로그인 가능하면 true </returns>
		public bool CanLogin()
		{
			// A failed check triggers one refresh attempt and a second check; any exception from
			// these calls ends in false.
			try
			{
				// 이 함수는 로그인에 관련 된 2가지를 확인 합니다.
				// - 액세스 토큰이 있는
				// - 인증에 사용되는 토큰이 만료되지 않았다.
				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}

				if (!CheckAccessToken(AccessToken))
				{
					RefreshAccessToken(this.RefreshToken);

					if (!CheckAccessToken(AccessToken))
					{
						return false;
					}
				}

				if (string.IsNullOrEmpty(AccessToken))
				{
					return false;
				}

				return true;
			}
			catch
			{
			}

			return false;
		}

		
		// AlbumIn을 가지고 다니는 List를 invoke하지 못하는 문제로 인하여, 배열을 할당해서 꺼낸다.
		public AlbumInfo[] GetAlbumList()
		{
			// The access token goes in the query string rather than an Authorization header. Any
			// failure returns an empty array, so callers see an error the same way as an account
			// with no albums.
			try
			{
				string uri = Con.AlbumsMeURI + AccessToken;

				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
				httpWebRequest.Method = Con.Get;
				httpWebRequest.KeepAlive = true;
				httpWebRequest.SendChunked = false;
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.Headers.Add(Con.GData, Con.Mivolix);
				httpWebRequest.ContentLength = 0;

				WebResponse webResponse = httpWebRequest.GetResponse();
				using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
				{
					string xml = sr.ReadToEnd();
					// The static overload drops entries that are not albums or are the default
					// album.
					List<AlbumInfo> lst = GetAlbumList(xml);
					return lst.ToArray();
				}
			}
			catch
			{
			}
			return new AlbumInfo[0];
		}

		/// <summary>
		/// Each entry element is mapped by GetAlbumInfoFromElement; an entry that throws or yields
		/// null is skipped, so one malformed entry does not lose the rest. Invalid XML makes
		/// LoadXml throw to the caller.
		/// </summary>
		private static List<AlbumInfo> GetAlbumList(string xml)
		{
			XmlDocument xd = new XmlDocument();

			List<AlbumInfo> lst = new List<AlbumInfo>();

			xd.LoadXml(xml);

			XmlNodeList node = xd.GetElementsByTagName(Con.Entry);

			foreach (XmlNode n in node)
			{
				if (n is XmlElement)
				{
					try
					{
						XmlElement xe = (XmlElement)n;
						AlbumInfo info = GetAlbumInfoFromElement(xe);
						if (info != null)
						{
							lst.Add(info);
						}
					}
					catch
					{
					}
				}
			}
			return lst;
		}


		/// <summary>
		/// Only the first category element in document order counts: its term attribute decides and
		/// later categories are ignored. No category gives false.
		/// </summary>
		private static bool HasAlbumElement(XmlElement xe)
		{
			XmlNodeList list = xe.GetElementsByTagName(Con.Category);

			foreach (XmlNode n in list)
			{
				if (n is XmlElement)
				{
					XmlElement el = (XmlElement)n;
					// ALBUM 엘리먼트 이다.
					return el.GetAttribute(Con.Term) == Con.Album;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks only at the first matching type element; its trimmed text is compared to
		/// Con.Default ignoring case. A missing element or an error counts as not default.
		/// </summary>
		private static bool IsDefaultAlbum(XmlElement xe)
		{
			try
			{
				XmlNodeList list = xe.GetElementsByTagName(Con.GphotoType);

				foreach (XmlNode n in list)
				{
					if (n is XmlElement)
					{
						XmlElement el = (XmlElement)n;
						string s = el.InnerText.Trim();
						return string.Compare(s, Con.Default, StringComparison.InvariantCultureIgnoreCase ) == 0;
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Returns null for non-album or default entries, which GetAlbumList then skips; a missing
		/// id or title becomes an empty string.
		/// </summary>
		private static AlbumInfo GetAlbumInfoFromElement(XmlElement xe)
		{
			if (HasAlbumElement(xe) && !IsDefaultAlbum(xe))
			{
				string id = GetIDFromElement(xe);
				string name = GetNameFromElement(xe);

				return new AlbumInfo(id, name);
			}
			return null;
		}

		/// <summary>
		/// The first title element among all descendants wins; none gives an empty string.
		/// </summary>
		private static string GetNameFromElement(XmlElement xe)
		{
			XmlNodeList list = xe.GetElementsByTagName(Con.Title);

			foreach (XmlNode n in list)
			{
				if (n is XmlElement)
				{
					return ((XmlElement)n).InnerText;
				}
			}

			return string.Empty;
		}

		private static string GetIDFromElement(XmlElement xe)
		{

			XmlNodeList list = xe.GetElementsByTagName(Con.GphotoId);

			foreach (XmlNode n in list)
			{
				if (n is XmlElement)
				{
					return ((XmlElement)n).InnerText;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// 인증에 사용되는 토큰(AccessToken)이 만료되었는지 확인 한다.
		/// 만료되지 않았으면 true를 반환합니다.
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		private static bool CheckAccessToken(String accessToken)
		{
			// The token counts as valid only when the response is JSON whose expires_in parses as
			// an integer; an error status, a missing key or non-numeric text all throw and give
			// false. The parsed value is discarded, so even an expires_in of 0 returns true.
			try
			{
				string uri = Con.TokenInfoURI + accessToken;

				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
				httpWebRequest.Method = Con.Post;
				httpWebRequest.KeepAlive = true;
				httpWebRequest.SendChunked = false;
				httpWebRequest.ServicePoint.Expect100Continue = false;
				httpWebRequest.Headers.Add(Con.GData, Con.Mivolix);
				httpWebRequest.ContentLength = 0;

				WebResponse webResponse = httpWebRequest.GetResponse();

				using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
				{
					string json = streamReader.ReadToEnd();
					JsonData jsdata= JsonMapper.ToObject(json);
					int.Parse(jsdata["expires_in"].ToString());

				}
				return true;
			}
			catch
			{
			}

			return false;
		}
		/// <summary>
		/// 인증파일과 매칭하는 코드를 Access Token으로 교환하는 과정
		/// </summary>
		/// <param name="authorization_code"></param>
		public bool Authenticate(String authorization_code)
		{
			// Exchanges the code from the sign-in dialog for tokens. The tokens are cleared first,
			// so a failed request or parse leaves the action signed out; exceptions are not caught
			// here, and the method returns true whenever it completes.
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Con.AuthenticationURI_OAuth2Token);

			httpWebRequest.Method = Con.Post;
			httpWebRequest.ContentType = Con.Post_ContentType;
  
			this.AccessToken = string.Empty;
			this.RefreshToken = string.Empty;
			TokenType = string.Empty;

			string s = string.Empty;
			s += "code=" + authorization_code;
			s += "&client_id=" + ClientInfo.ClientId.Decrypt_AES();
			s += "&client_secret=" + ClientInfo.ClientSecret.Decrypt_AES();
			s += "&redirect_uri=http://localhost";
			s += "&grant_type=authorization_code";

			// ContentLength is the UTF-8 byte count, not the character count.
			byte[] byteArray = Encoding.UTF8.GetBytes(s);
			httpWebRequest.ContentLength = byteArray.Length;

			using (Stream dataStream = httpWebRequest.GetRequestStream())
			{
				dataStream.Write(byteArray, 0, byteArray.Length);
			}

			HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

			using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
			{
				string json = sr.ReadToEnd();

				JsonData jsdata = JsonMapper.ToObject(json);

				// A response lacking one of these keys throws after the earlier assignments, so
				// TokenType may be set while AccessToken stays empty.
				TokenType = jsdata["token_type"].ToString();
				RefreshToken = jsdata["refresh_token"].ToString();
				AccessToken = jsdata["access_token"].ToString();				
			}
			return true;
		}

		/// <summary>
		/// 요청입력된 refrestToken으로 엑세스 토큰을 재요청하여 갱신한다.
		/// </summary>
		/// <param name="refreshToken"></param>
		/// <returns></returns>
		private bool RefreshAccessToken(String refreshToken)
		{
			// Only TokenType and AccessToken are replaced, so the stored RefreshToken is kept. Any
			// failure returns false and may leave the previous AccessToken, so the caller's second
			// CheckAccessToken sees the same token.
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Con.AuthenticationURI_OAuth2Token);
				httpWebRequest.Method = Con.Post;
				httpWebRequest.ContentType = Con.Post_ContentType;

				string s = string.Empty;
				s += "refresh_token=" + refreshToken;
				s += "&client_id=" + ClientInfo.ClientId.Decrypt_AES();
				s += "&client_secret=" + ClientInfo.ClientSecret.Decrypt_AES();
				s += "&grant_type=refresh_token";

				byte[] byteArray = Encoding.UTF8.GetBytes(s);
				httpWebRequest.ContentLength = byteArray.Length;

				using (Stream dataStream = httpWebRequest.GetRequestStream())
				{
					dataStream.Write(byteArray, 0, byteArray.Length);
				}

				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

				using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
				{
					string json = sr.ReadToEnd();

					JsonData jsdata = JsonMapper.ToObject(json);

					TokenType = jsdata["token_type"].ToString();
					AccessToken = jsdata["access_token"].ToString();
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// AccessToken으로 사용할 인증 문자열을 수집하는 Dialog창을 표시한다.
		/// </summary>
		/// <param name="window"></param>
		/// <returns></returns>
		public string ShowAuthentificationDialog(IWin32Window window)
		{
			// Returns the code entered when the dialog closes with OK; any other result gives an
			// empty string, which callers treat as no sign-in.
			using (AuthenticationForm authentificationForm = new AuthenticationForm())
			{
				if (authentificationForm.ShowDialog(window) == DialogResult.OK)
				{
					return authentificationForm.AuthentificationCode;
				}
			}

			return string.Empty;
		}

		#region 이미지 리사이저. AR을 유지한 체 Picasa Web 최대 수치보다 큰 이미지를 줄여서 사용한다.

		/// <summary>
		/// Fits the image inside width by height keeping the aspect ratio by using the smaller
		/// ratio. Example: 4000x3000 into 2048x2048 gives ratios 0.512 and 0.683, so 0.512 and a
		/// 2048x1536 bitmap. On failure the partial bitmap is disposed and null is returned; the
		/// caller owns the result.
		/// </summary>
		private static Image ResizeImage(Image imgToResize, int width, int height)
		{
			Bitmap b = null;

			try
			{
				float nPercentW = ((float)width / imgToResize.Width);
				float nPercentH = ((float)height / imgToResize.Height);

				float nPercent = Math.Min(nPercentW, nPercentH);

				// From here nPercentW and nPercentH hold the scaled width and height in pixels,
				// not ratios, and ExtraSlowResizeImage receives them in that meaning.
				nPercentW = imgToResize.Width * nPercent;
				nPercentH = imgToResize.Height * nPercent;

				// The cast truncates, so a scaled 1535.9 becomes 1535.
				width = (int)nPercentW;
				height = (int)nPercentH;

				b = new Bitmap(width, height);

				using (Graphics g = Graphics.FromImage(b))
				{
					using (Brush bb = new SolidBrush(Color.Transparent))
					{
						// Clears the new bitmap so any area left undrawn is transparent.
						g.FillRectangle(bb, 0, 0, width, height);

						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

						bool draw = false;

						// If DrawImage throws, including OutOfMemoryException, the manual row copy
						// below is used instead of giving up.
						try
						{
							g.DrawImage(imgToResize, 0, 0, width, height);
							draw = true;
						}
						catch (System.OutOfMemoryException)
						{
						}
						catch
						{
						}

						if (!draw)
						{
							ExtraSlowResizeImage(imgToResize, width, height, b, nPercentW, nPercentH);
						}
					}
				}
				return b;
			}
			catch (System.IO.IOException)
			{
				// Both catch paths dispose the partial bitmap before returning null.
				if (b != null)
				{
					b.Dispose();
				}
				return null;
			}
			catch (System.Exception )
			{
				if (b != null)
				{
					b.Dispose();
				}
				return null;
			}
		}

		/// <summary>
		/// Nearest-neighbour fallback that copies one row at a time: destination row y reads source
		/// row y*sourceHeight/scaledHeight as 32bpp, columns are sampled the same way, and alpha is
		/// forced to 255. Example: 4000 wide to 2048 maps destination column 1 to source column 1
		/// (4000/2048 = 1.95, truncated). An error on a row is swallowed and that row keeps its
		/// earlier fill; both locks are released before the next row.
		/// </summary>
		private static void ExtraSlowResizeImage(Image imgToResize, int width, int height, Bitmap b, float nPercentW, float nPercentH)
		{
			Bitmap bi = (Bitmap)imgToResize;
			// Each buffer holds 4 bytes per pixel plus one spare byte; the destination length uses
			// the scaled width rounded up.
			byte[] destLine = new byte[((int)Math.Ceiling(nPercentW)) * 4 + 1];
			int i;
			for (i = 0; i < destLine.Length; i++)
			{
				destLine[i] = 0;
			}
			byte[] sourceLine = new byte[bi.Width * 4 + 1];
			for (int y = 0; y < nPercentH; y++)
			{
				BitmapData sourceData = null;
				BitmapData destData = null;

				try
				{
					int sourceLineIndex = (int)((y * bi.Height) / nPercentH);
					// Math.Min keeps the locked row inside the source when rounding reaches past
					// the last row.
					sourceData = bi.LockBits(new Rectangle(0, Math.Min(sourceLineIndex, bi.Height - 1), bi.Width, 1),
						ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
					Marshal.Copy(sourceData.Scan0, sourceLine, 0, bi.Width * 4);
					// 한개의 Line씩 그리자.
					for (i = 0; i < nPercentW; i++)
					{
						int sourcePos = (int)((i * bi.Width) / nPercentW);
						destLine[i * 4] = sourceLine[sourcePos * 4];
						destLine[i * 4 + 1] = sourceLine[sourcePos * 4 + 1];
						destLine[i * 4 + 2] = sourceLine[sourcePos * 4 + 2];
						destLine[i * 4 + 3] = 255;
					}
					// b already has the truncated scaled size, so both offsets come out 0:
					// (int)(1535 - 1535.9) is 0, and Math.Min clamps the row to b.
					int destFormY = Math.Min(b.Height - 1, (int)(height - nPercentH) / 2 + y);
					int destFormX = (int)(width - nPercentW) / 2;
					// Locks one destination row from destFormX to the right edge and copies the
					// scaled width in bytes.
					destData = b.LockBits(new Rectangle(destFormX, destFormY, b.Width - destFormX, 1), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					Marshal.Copy(destLine, 0, destData.Scan0, (int)nPercentW * 4);
				}
				catch (System.Exception )
				{
				}
				// Unlocks only what was locked, including after a swallowed error.
				if (sourceData != null) bi.UnlockBits(sourceData);
				if (destData != null) b.UnlockBits(destData);
			}
		}

		#endregion 이미지 리사이저. AR을 유지한 체 Picasa Web 최대 수치보다 큰 이미지를 줄여서 사용한다.

		public void AddFile(IFileInfo fileInfo)
		{
			m_FileList.Add(fileInfo);
		}

		/// <summary>
		/// Only sets the flag: an upload in progress finishes and the loop stops before the next
		/// file. Returns true.
		/// </summary>
		public bool Cancel()
		{
			m_Canceled = true;
			return true;
		}

		/// <summary>
		/// Runs on the thread DoAction starts and sets to STA, which the Windows Forms dialog
		/// needs.
		/// </summary>
		[STAThread]
		private void ShowAuthentificationDialog(object x)
		{
			try
			{
				// pa is the instance DoAction passes, so Authenticate stores the tokens on it.
				// Every exception is swallowed so the worker thread does not end with an unhandled
				// error; DoAction continues with whatever tokens exist.
				PicasaActionImpl pa = (PicasaActionImpl)x;
				// _STAWindow supplies a zero handle, so the dialog has no owner window.
				string response = ShowAuthentificationDialog(new _STAWindow());

				if (!string.IsNullOrEmpty(response))
				{
					try
					{
						pa.Authenticate(response);
					}
					catch (System.Exception )
					{
					}
				}
			}
			catch (System.Exception )
			{
			}
		}

		/// <summary>
		/// Runs the whole job on the calling thread and blocks until the sign-in dialog, if shown,
		/// closes. Failures in the run surface as ActionException: a per-file error is wrapped with
		/// the abort prompt, and the outer catch wraps again using only its message. The temp
		/// folder is deleted in finally whether or not the run succeeds.
		/// </summary>
		public void DoAction()
		{
			m_Canceled = false;
			string tempPath = Path.GetTempPath();
			// The folder name ends in the process id, so two running instances do not share
			// resized copies.
			string destPath = Path.Combine(tempPath, Con.dc32 + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));

			try
			{
				// 인증을 위한 URL확인이 되지 않으면 인증 옵션 동작
				if (!this.CanLogin())
				{
					try
					{
						// Join makes DoAction wait for the user; a cancelled dialog leaves the
						// tokens empty, and the per-file token check below then throws at the
						// first file.
						Thread th = new Thread(new ParameterizedThreadStart(this.ShowAuthentificationDialog));

						th.SetApartmentState(ApartmentState.STA);

						th.Start(this);

						th.Join();
					}
					catch
					{
					}
				}

				// 앨범을 찾거나 생성한다. 
				CheckAlbum();

				// Counts only uploaded files and drives the progress percentage.
				int i = 0;
				foreach (IFileInfo fileInfo in m_FileList)
				{
					string fileName = fileInfo.FileName;
					if (m_Canceled)
					{
						break;
					}
					try
					{
						try
						{
							// A resize failure keeps the original path, so the full-size file is
							// uploaded.
							fileName = InternalResizeImage(destPath, fileName);
						}
						catch
						{
						}
						

						// 2016 추가, 로그인이 안된상태의 작업이 있다면 여기서계속 실패함
						if ((CheckAccessToken(AccessToken) == false) && ((RefreshAccessToken(this.RefreshToken) == false) || (CheckAccessToken(AccessToken) == false)))
						{
							// Reached when the token fails the check and either the refresh fails
							// or the refreshed token still fails; short-circuiting means a valid
							// token costs one check per file.
							throw new ActionException(Resources.User_request_is_aborted);
						}
						
						Upload(fileName);
						i++;

						// 진행 상태
						if (ProgressChanged != null)
						{
							// The file just uploaded is counted, so with 4 files it reports 25,
							// 50, 75 and 100.
							ProgressChanged(this, new ProgressChangedEventArgs((100 * i) / m_FileList.Count, null));
						}
					}
					catch (Exception ex)
					{
						// Any per-file error stops the loop, so the remaining files are not tried.
						throw new ActionException(Resources.User_request_is_aborted + Environment.NewLine + ex.Message + Environment.NewLine + Resources.Do_you_want_to_abort_the_job, ex);
					}
				}
			}
			catch (Exception e)
			{
				// Only the message is kept; the inner exception is not attached here.
				throw new ActionException(e.Message);
			}
			finally
			{
				// Removes the resized copies, including after a failed or cancelled run.
				if (Directory.Exists(destPath))
				{
					Directory.Delete(destPath, true);
				}
			}
		}
		/// <summary>
		/// 앨범을 검색하거나 생성한다.
		/// </summary>
		private void CheckAlbum()
		{
			// Keeps AlbumId when the album list contains it; otherwise matches AlbumName exactly
			// and case-sensitively, and failing that creates the album. If AlbumId is not found
			// and AlbumName is empty, AlbumId is left unchanged. A failed list fetch gives an
			// empty list, which leads to inserting a new album.
			AlbumInfo[] list =this.GetAlbumList();

			if (!string.IsNullOrEmpty(AlbumId))
			{
				foreach (AlbumInfo info in list)
				{
					if (info.Id == AlbumId)
					{
						return;
					}
				}
			}

			if (!string.IsNullOrEmpty(AlbumName))
			{
				// The stored id is not in the list, so the album is found by name or created.
				AlbumId = string.Empty;
				foreach (AlbumInfo info in list)
				{
					if (info.Name == AlbumName)
					{
						AlbumId = info.Id;
						break;
					}
				}
				if (string.IsNullOrEmpty(AlbumId))
				{
					// InsertAlbum returns an empty string on failure, so Upload then posts to
					// Con.InsertAlbumURI.
					AlbumId = InsertAlbum(AlbumName);
				}
			}
		}
		/// <summary>
		/// 앨범을 추가하고  그 식별자를 반환한다.
		/// </summary>
		/// <param name="s"></param>
		/// <returns>반환 오류시 string.Empty</returns>
		private string InsertAlbum(string s)
		{
			// Posts an Atom entry built from Con.InsertAlbum with the name XML-escaped, so
			// characters such as & and < stay valid. The response is parsed as a feed and the
			// first album entry's id is returned; any error or no album entry gives an empty
			// string.
			try
			{


				HttpWebRequest httpWebRequest = MakeRequest(Con.Post, Con.AlbumFeedURI);
				httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
				httpWebRequest.Headers.Add(Con.Authorization, TokenType + " " + AccessToken);
				httpWebRequest.ContentType = Con.AtomXml;

				string atom = string.Format(Con.InsertAlbum, System.Security.SecurityElement.Escape(s));

				byte[] byteArray = Encoding.UTF8.GetBytes(atom);
				httpWebRequest.ContentLength = byteArray.Length;

				using (Stream dataStream = httpWebRequest.GetRequestStream())
				{
					dataStream.Write(byteArray, 0, byteArray.Length);
				}

				HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

				using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
				{
					List<AlbumInfo> lst = GetAlbumList(sr.ReadToEnd());
					if (lst.Count > 0)
					{
						return lst[0].Id;
					}
				}
			}
			catch
			{
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the path to upload: a resized copy in path, keeping the original file name, when
		/// the image exceeds the chosen limit, otherwise the original fileName. Other ImageSize
		/// values skip resizing. A file that is not an image makes new Bitmap throw, which DoAction
		/// catches before uploading the original.
		/// </summary>
		private string InternalResizeImage(string path, string fileName)
		{
			if (m_ImageSize == ImageSize.Size_1024 || m_ImageSize == ImageSize.Size_1600 || m_ImageSize == ImageSize.Size_1024 || m_ImageSize == ImageSize.Size_2048 || m_ImageSize == ImageSize.Size_800)
			{
				using (Bitmap b = new Bitmap(fileName))
				{
					if (ResizeNecessary(b.Size))
					{
						if (!Directory.Exists(path))
						{
							Directory.CreateDirectory(path);
						}

						Size s = GetImageSize();

						// A null result from ResizeImage makes Save throw, and the catch then
						// keeps the original path.
						using (Bitmap rb = (Bitmap)ResizeImage(b, s.Width, s.Height))
						{
							try
							{
								string dest = Path.Combine(path, Path.GetFileName(fileName));

								// The source format is kept, so the extension still names the
								// content type.
								rb.Save(dest, b.RawFormat);
								fileName = dest;

							}
							catch
							{
							}
						}
					}
				}
			}
			return fileName;
		}

		/// <summary>
		/// A square bound that, with ResizeImage's fit, limits the longer side: 3000x4000 under
		/// Size_1600 becomes 1200x1600. Unlisted values give 2048.
		/// </summary>
		private Size GetImageSize()
		{
			switch (this.m_ImageSize)
			{
				case ImageSize.Size_1024:
					return new Size(1024, 1024);
				case ImageSize.Size_1600:
					return new Size(1600, 1600);
				case ImageSize.Size_2048:
					return new Size(2048, 2048);
				case ImageSize.Size_800:
					return new Size(800, 800);
			}
			return new Size(2048, 2048);
		}
		/// <summary>
		/// 이미지 사이즈를 조정해야 하는지 사이즈를 기준으로 확인한다.
		/// 해당 이미지가 사용자가 원하는 사이즈를 넘어서면 true를 반환한다.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private bool ResizeNecessary(Size s)
		{
			// The test is strictly greater, so 2048x1000 under Size_2048 is uploaded unchanged.
			switch (this.m_ImageSize)
			{
				case ImageSize.Size_1024:
					return s.Width > 1024 || s.Height > 1024;
				case ImageSize.Size_1600:
					return s.Width > 1600 || s.Height > 1600;
				case ImageSize.Size_2048:
					return s.Width > 2048 || s.Height > 2048;
				case ImageSize.Size_800:
					return s.Width > 800 || s.Height > 800;
			}

			return false;
		}

		public Guid Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// XmlSerializer goes through WriteXml below, so the token elements are written encoded.
		/// </summary>
		public void Save(string fileName)
		{
			XmlSerializer xmlS = new XmlSerializer(typeof(PicasaActionImpl));

			using (StreamWriter sw = new StreamWriter(fileName))
			{
				xmlS.Serialize(sw, this);
			}

		}

		/// <summary>
		/// No named parameters are supported; each call throws.
		/// </summary>
		public void SetParameter(string name, object value)
		{
			throw new NotSupportedException();
		}

		public Guid TypeId
		{
			// Fixed for the type and parsed from Con.TypeId on each read, unlike the per-instance
			// Id.
			get { return new Guid(Con.TypeId); }
		}

		/// <summary>
		/// ext includes the leading dot; matching ignores case, so .JPG works, and anything
		/// unlisted, including an empty extension, gives an empty string.
		/// </summary>
		private string GetContentType(string ext)
		{
			if (string.Compare(ext, ".jpg", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_jpg;
			}

			if (string.Compare(ext, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_jpg;
			}

			if (string.Compare(ext, ".jpe", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_jpg;
			}

			if (string.Compare(ext, ".png", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_png;
			}

			if (string.Compare(ext, ".bmp", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_bmp;
			}

			if (string.Compare(ext, ".tif", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_tiff;
			}

			if (string.Compare(ext, ".tiff", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_tiff;
			}

			if (string.Compare(ext, ".gif", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return Con.Image_gif;
			}

			return string.Empty;
		}
		#endregion PUBLIC_METHOD

		#region IXmlSerializable members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Maps each known element name to a setter and hands the reader to
		/// SerializationUtility.ParseTree. Fields whose element is absent keep their current
		/// values, such as the constructor defaults; bad Guid or ImageSize text throws from its
		/// handler.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			Dictionary<string, XmlElementFoundEventHandler> elementHandler = new Dictionary<string, XmlElementFoundEventHandler>();
			// Default kept when the document has no version element.
			Version version = new Version("1.0.0.1");

			elementHandler.Add(Con.Version, delegate(object sender, XmlElementFoundEventArgs e)
			{
				version = new Version(e.Value);
			});

			elementHandler.Add(Con.Name, delegate(object sender, XmlElementFoundEventArgs e)
			{
				Name = e.Value;
			});

			elementHandler.Add(Con.Id, delegate(object sender, XmlElementFoundEventArgs e)
			{
				Id = new Guid(e.Value);
			});

			elementHandler.Add(Con.AccessToken, delegate(object sender, XmlElementFoundEventArgs e)
			{
				AccessToken = e.Value;
			});

			elementHandler.Add(Con.RefreshToken, delegate(object sender, XmlElementFoundEventArgs e)
			{
				RefreshToken = e.Value;
			});

			elementHandler.Add(Con.TokenType, delegate(object sender, XmlElementFoundEventArgs e)
			{
				TokenType = e.Value;
			});

			elementHandler.Add(Con.FolderID, delegate(object sender, XmlElementFoundEventArgs e)
			{
				Folder = e.Value;
			});

			elementHandler.Add(Con.AlbumId, delegate(object sender, XmlElementFoundEventArgs e)
			{
				AlbumId = e.Value;
			});

			elementHandler.Add(Con.AlbumName, delegate(object sender, XmlElementFoundEventArgs e)
			{
				AlbumName = e.Value;
			});

			elementHandler.Add(Con.ImageSize, delegate(object sender, XmlElementFoundEventArgs e)
			{
				// The text must be an ImageSize member name as WriteXml's ToString produces, such
				// as Size_1024.
				this.ImageSize = (ImageSize)Enum.Parse(typeof(ImageSize), e.Value);
			});
			SerializationUtility.ParseTree(reader, elementHandler, Con.IPicasaAction);

		}

		/// <summary>
		/// Element names match the handlers in ReadXml; the two tokens go through EncryptUtility
		/// with Scheduler.KEY while the other fields are plain text. A null writer writes nothing.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}

			// Picasa Action ver 1.0.0.1
			writer.WriteElementString(Con.Version, "1.0.0.1");

			// Action 이름
			writer.WriteElementString(Con.Name, Name);

			// ID
			writer.WriteElementString(Con.Id, Id.ToString());

			// 인증 함수
			EncryptUtility.WriteEncodeTextToXml(writer, Con.AccessToken, AccessToken, Scheduler.KEY);
			EncryptUtility.WriteEncodeTextToXml(writer, Con.RefreshToken, RefreshToken, Scheduler.KEY);

			// 인증 타입
			writer.WriteElementString(Con.TokenType, TokenType);

			//  업로드할 폴더 ID
			writer.WriteElementString(Con.FolderID, Folder);
			
			//  앨범 ID
			writer.WriteElementString(Con.AlbumId, this.AlbumId);
			//  앨범 이름
			writer.WriteElementString(Con.AlbumName, this.AlbumName);

			//  이미지 크기
			writer.WriteElementString(Con.ImageSize, this.ImageSize.ToString());

		}

		/// <summary>
		/// Clears the tokens in memory only; settings saved earlier keep them until Save runs
		/// again.
		/// </summary>
		public void Logout()
		{
			AccessToken = string.Empty;
			RefreshToken = string.Empty;
			TokenType = string.Empty;
		}

		#endregion IXmlSerializable members

		/// <summary>
		/// Owner window with a zero handle for the dialog shown on the worker thread.
		/// </summary>
		private sealed class _STAWindow : IWin32Window
		{
			public IntPtr Handle
			{
				get { return IntPtr.Zero; }
			}
		}
	}
}
