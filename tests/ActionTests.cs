using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Xml.Serialization;

using GoogleStandIn;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Xunit;

namespace PicasaAction.Tests
{
	/// <summary>
	/// The action's jobs, run as the host runs them, against the stand-in server that the first
	/// test starts at the address of this assembly's config file. The tests of one class run one
	/// at a time, so no DoAction shares the action's temp folder with another.
	/// </summary>
	public class ActionTests
	{
		#region FIELDS

		/// <summary>
		/// A fresh random folder, so files from earlier runs cannot satisfy the File.Exists checks.
		/// </summary>
		private static readonly string s_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private static readonly StringWriter s_Log = new StringWriter();

		#endregion FIELDS

		static ActionTests()
		{
			// The static constructor runs once, before the class is first used, so the listener
			// starts once. TextWriter.Synchronized is needed because the server's thread writes to
			// the log while a test reads it.
			new StandInServer(ConfigurationManager.AppSettings[Con.ServiceAddress], s_Folder, TextWriter.Synchronized(s_Log)).Start();
		}

		[Fact]
		public void SaveWritesTokensEncodedAndLoadsEveryValue()
		{
			PicasaActionImpl action = new PicasaActionImpl();
			action.Name = "Upload";
			action.AccessToken = "access-token";
			action.RefreshToken = "refresh-token";
			action.TokenType = "Bearer";
			action.Folder = "folder";
			action.AlbumId = "7";
			action.AlbumName = "Trip";
			action.ImageSize = ImageSize.Size_1024;
			string file = Path.GetTempFileName();
			action.Save(file);

			string xml = File.ReadAllText(file);
			// Only absence is checked: the tokens must not appear as plain text in the saved XML.
			Assert.DoesNotContain("access-token", xml);
			Assert.DoesNotContain("refresh-token", xml);

			PicasaActionImpl loaded;
			using (StreamReader reader = new StreamReader(file))
			{
				loaded = (PicasaActionImpl)new XmlSerializer(typeof(PicasaActionImpl)).Deserialize(reader);
			}
			// One assertion compares all nine values, Id included, so a loaded action keeps its
			// identity.
			Assert.Equal(
				new object[] { action.Id, "Upload", "access-token", "refresh-token", "Bearer", "folder", "7", "Trip", ImageSize.Size_1024 },
				new object[] { loaded.Id, loaded.Name, loaded.AccessToken, loaded.RefreshToken, loaded.TokenType, loaded.Folder, loaded.AlbumId, loaded.AlbumName, loaded.ImageSize });
		}

		[Fact]
		public void SignInRefreshesABrokenTokenAndSignsOut()
		{
			PicasaActionImpl action = SignedIn();
			Assert.True(action.CanLogin());

			string accessToken = action.AccessToken;
			action.AccessToken = "broken";
			Assert.True(action.CanLogin());
			Assert.NotEqual("broken", action.AccessToken);
			Assert.NotEqual(accessToken, action.AccessToken);

			action.Logout();
			Assert.False(action.CanLogin());
			Assert.Throws<WebException>(() => new PicasaActionImpl().Authenticate("never-issued"));
		}

		[Fact]
		public void AlbumListLeavesTheDefaultAlbumOut()
		{
			PicasaActionImpl action = SignedIn();
			action.AddFile(new ActionFileInfo(MakeImage("default.png", 40, 30, ImageFormat.Png)));
			action.DoAction();
			Assert.True(File.Exists(Path.Combine(s_Folder, "default", "default.png")));

			action.AlbumName = "List " + Guid.NewGuid();
			action.DoAction();
			AlbumInfo[] albums = action.GetAlbumList();
			Assert.Contains(albums, a => a.Id == action.AlbumId && a.Name == action.AlbumName);
			// Once created, "default" appears in the feed with albumType Default, yet GetAlbumList
			// must leave it out.
			Assert.DoesNotContain(albums, a => a.Id == "default");

			action.AccessToken = "not-issued";
			// An unissued token gets 401, and GetAlbumList must return an empty array rather than
			// throw.
			Assert.Empty(action.GetAlbumList());
		}

		[Fact]
		public void UploadShrinksLargeImagesAndMakesTheAlbumOnce()
		{
			PicasaActionImpl action = SignedIn();
			action.ImageSize = ImageSize.Size_800;
			// The '&' and '<' check escaping of the title both in the new-album entry and in the
			// feed that lists it.
			action.AlbumName = "Upload & <" + Guid.NewGuid() + ">";
			string png = MakeImage("small.png", 40, 30, ImageFormat.Png);
			action.AddFile(new ActionFileInfo(MakeImage("large.jpg", 1200, 900, ImageFormat.Jpeg)));
			action.AddFile(new ActionFileInfo(png));
			List<int> progress = new List<int>();
			action.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);
			// The PNG stays open for reading during DoAction, so the action must be able to read a
			// file that another handle holds open.
			using (new FileStream(png, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				action.DoAction();
			}

			string album = Path.Combine(s_Folder, action.AlbumId);
			using (Bitmap large = new Bitmap(Path.Combine(album, "large.jpg")))
			{
				// A 1200x900 image at Size_800 scales by 800/1200 to 800x600, keeping the aspect
				// ratio.
				Assert.Equal(new Size(800, 600), large.Size);
			}
			// The small PNG must arrive byte for byte, and the log line must show its size and the
			// image/png content type.
			Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(Path.Combine(album, "small.png")));
			Assert.Contains("small.png, " + new FileInfo(png).Length + " bytes, image/png", s_Log.ToString());
			// Two files give one progress report each: 50, then 100.
			Assert.Equal(new[] { 50, 100 }, progress);
			Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), Con.dc32 + Process.GetCurrentProcess().Id)));

			// The copy keeps the album name; with AlbumId emptied, the action must find the
			// existing album rather than create a second one.
			PicasaActionImpl again = new PicasaActionImpl(action);
			again.AlbumId = string.Empty;
			again.AddFile(new ActionFileInfo(png));
			again.DoAction();
			Assert.Equal(action.AlbumId, again.AlbumId);
			Assert.Single(again.GetAlbumList(), a => a.Name == action.AlbumName);

			// An album id the server does not know, together with a new name, must lead to a new
			// album with a new id.
			again.AlbumId = "deleted";
			again.AlbumName = "New " + Guid.NewGuid();
			again.DoAction();
			Assert.True(File.Exists(Path.Combine(s_Folder, again.AlbumId, "small.png")));

			// An unknown id with no name must fail with an ActionException.
			again.AlbumId = "unknown";
			again.AlbumName = string.Empty;
			Assert.Throws<ActionException>(() => again.DoAction());
		}

		#region HELPERS

		/// <summary>
		/// A new action signed in with a code from the sign-in page.
		/// </summary>
		private static PicasaActionImpl SignedIn()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Con.AuthenticationURI_OAuth2Auth + "?redirect_uri=http://localhost");
			request.AllowAutoRedirect = false;
			PicasaActionImpl action = new PicasaActionImpl();
			using (WebResponse response = request.GetResponse())
			{
				action.Authenticate(response.Headers["Location"].Split('=')[1]);
			}
			return action;
		}

		private static string MakeImage(string name, int width, int height, ImageFormat format)
		{
			// Each image gets its own random folder, so its file name stays exactly as given, and
			// that name becomes the Slug and the stored name.
			string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, name);
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				bitmap.Save(file, format);
			}
			return file;
		}

		#endregion HELPERS
	}
}
