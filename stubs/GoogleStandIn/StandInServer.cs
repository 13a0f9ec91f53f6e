// Stand-in for Google's sign-in (OAuth 2) and for the parts of the Picasa Web Albums Data API
// that the action calls. It has no accounts: the sign-in page issues a code to whoever asks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace GoogleStandIn
{
	/// <summary>
	/// Serves the sign-in page, the token and token info addresses, the album feed, new albums
	/// and new photos, and prints one line for each request.
	/// </summary>
	public class StandInServer
	{
		#region FIELDS

		private const string Feed = "/data/feed/api/user/default";
		private const string AlbumPath = Feed + "/albumid/";
		private const string DefaultAlbum = "default";
		private const string Json = "application/json";
		private const string Atom = "application/atom+xml";
		private const int Lifetime = 3600;

		private HttpListener m_Listener = new HttpListener();
		private string m_Folder;
		private TextWriter m_Log;
		private int m_LastAlbumId;
		private HashSet<string> m_Codes = new HashSet<string>();
		private HashSet<string> m_RefreshTokens = new HashSet<string>();
		private Dictionary<string, DateTime> m_AccessTokens = new Dictionary<string, DateTime>();
		private Dictionary<string, string> m_Albums = new Dictionary<string, string>();

		#endregion FIELDS

		#region Construction

		/// <param name="address">The loopback address and port to listen on.</param>
		/// <param name="folder">Where uploaded photos are stored, a folder an album.</param>
		/// <param name="log">Where the line for each request goes.</param>
		public StandInServer(string address, string folder, TextWriter log)
		{
			m_Listener.Prefixes.Add(address.TrimEnd('/') + "/");
			m_Folder = folder;
			m_Log = log;
		}

		#endregion Construction

		#region PUBLIC_METHOD

		public static void Main(string[] args)
		{
			new StandInServer(args[0], args[1], Console.Out).Start();
			Console.WriteLine("Listening on {0}, photos go to {1}", args[0], Path.GetFullPath(args[1]));
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts listening and answers the requests one at a time on a background thread.
		/// </summary>
		public void Start()
		{
			m_Listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		#endregion PUBLIC_METHOD

		#region PRIVATE_METHOD

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context = m_Listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Answer(context, 500, "text/plain", e.Message, "failed: " + e.Message);
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			string token = request.QueryString["access_token"];
			string authorization = request.Headers["Authorization"];
			if (authorization != null && authorization.StartsWith("Bearer "))
			{
				token = authorization.Substring("Bearer ".Length);
			}

			if (path == "/o/oauth2/auth")
			{
				// client_id and redirect_uri go unchecked here, unlike Google, which refuses an
				// unknown client or a redirect address not registered for it.
				string code = Guid.NewGuid().ToString("N");
				m_Codes.Add(code);
				context.Response.RedirectLocation = request.QueryString["redirect_uri"] + "?code=" + code;
				Answer(context, 302, "text/plain", code, "code issued");
			}
			else if (path == "/o/oauth2/token" && request.HttpMethod == "POST")
			{
				NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
				string grant = form["grant_type"];
				// The token request's client_id and client_secret are never read here, unlike
				// Google's token endpoint, which refuses a client it cannot authenticate; any code
				// issued here and not yet used is accepted, once.
				if (grant == "authorization_code" && m_Codes.Remove(form["code"]))
				{
					string refreshToken = Guid.NewGuid().ToString("N");
					m_RefreshTokens.Add(refreshToken);
					Answer(context, 200, Json, NewAccessToken(",\"refresh_token\":\"" + refreshToken + "\""), "code exchanged for tokens");
				}
				else if (grant == "refresh_token" && m_RefreshTokens.Contains(form["refresh_token"]))
				{
					Answer(context, 200, Json, NewAccessToken(string.Empty), "access token refreshed");
				}
				else
				{
					Answer(context, 400, Json, "{\"error\":\"invalid_grant\"}", "grant refused: " + grant);
				}
			}
			else if (SecondsLeft(token) <= 0)
			{
				Answer(context, path == "/oauth2/v1/tokeninfo" ? 400 : 401, Json, "{\"error\":\"invalid_token\"}", "token refused");
			}
			else if (path == "/oauth2/v1/tokeninfo")
			{
				// Only expires_in is returned here, whereas Google's token info also carries
				// fields such as audience and scope.
				Answer(context, 200, Json, "{\"expires_in\":" + SecondsLeft(token) + "}", "token valid");
			}
			else if (path == Feed && request.HttpMethod == "GET")
			{
				StringBuilder feed = new StringBuilder("<feed xmlns='http://www.w3.org/2005/Atom' xmlns:gphoto='http://schemas.google.com/photos/2007'>");
				foreach (string id in m_Albums.Keys)
				{
					feed.Append(AlbumEntry(id));
				}
				Answer(context, 200, Atom, feed.Append("</feed>").ToString(), m_Albums.Count + " albums listed");
			}
			else if (path == Feed && request.HttpMethod == "POST")
			{
				XmlDocument entry = new XmlDocument();
				entry.Load(request.InputStream);
				string id = (++m_LastAlbumId).ToString();
				m_Albums[id] = entry.GetElementsByTagName("title")[0].InnerText;
				Answer(context, 201, Atom, AlbumEntry(id), "album " + id + " created: " + m_Albums[id]);
			}
			else if (path.StartsWith(AlbumPath) && request.HttpMethod == "POST")
			{
				string id = path.Substring(AlbumPath.Length);
				if (id == DefaultAlbum && !m_Albums.ContainsKey(id))
				{
					m_Albums[id] = "Drop Box";
				}
				if (!m_Albums.ContainsKey(id))
				{
					Answer(context, 404, "text/plain", "No such album", "album " + id + " not found");
					return;
				}
				string name = Path.GetFileName(Uri.UnescapeDataString(request.Headers["Slug"]));
				string file = Path.Combine(Directory.CreateDirectory(Path.Combine(m_Folder, id)).FullName, name);
				using (FileStream stream = File.Create(file))
				{
					request.InputStream.CopyTo(stream);
				}
				Answer(context, 201, Atom, "<entry xmlns='http://www.w3.org/2005/Atom'><title>" + SecurityElement.Escape(name) + "</title></entry>",
					string.Format("photo stored: {0}, {1} bytes, {2}", file, new FileInfo(file).Length, request.ContentType));
			}
			else
			{
				Answer(context, 404, "text/plain", "Not found", "not found");
			}
		}

		private string NewAccessToken(string more)
		{
			string accessToken = Guid.NewGuid().ToString("N");
			m_AccessTokens[accessToken] = DateTime.UtcNow.AddSeconds(Lifetime);
			return "{\"access_token\":\"" + accessToken + "\",\"token_type\":\"Bearer\",\"expires_in\":" + Lifetime + more + "}";
		}

		private int SecondsLeft(string accessToken)
		{
			DateTime expiry;
			if (accessToken == null || !m_AccessTokens.TryGetValue(accessToken, out expiry))
			{
				return 0;
			}
			return (int)(expiry - DateTime.UtcNow).TotalSeconds;
		}

		private string AlbumEntry(string id)
		{
			return "<entry xmlns='http://www.w3.org/2005/Atom' xmlns:gphoto='http://schemas.google.com/photos/2007'>"
				+ "<category scheme='http://schemas.google.com/g/2005#kind' term='http://schemas.google.com/photos/2007#album'/>"
				+ "<gphoto:id>" + id + "</gphoto:id><title>" + SecurityElement.Escape(m_Albums[id]) + "</title>"
				+ (id == DefaultAlbum ? "<gphoto:albumType>Default</gphoto:albumType>" : string.Empty) + "</entry>";
		}

		private void Answer(HttpListenerContext context, int status, string contentType, string body, string what)
		{
			m_Log.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, what);
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		#endregion PRIVATE_METHOD
	}
}
