/*
 * A command-line host that loads a PicasaActionImpl from an XML settings file if that file exists,
 * runs one command (login, albums, upload or logout) through the action's public members, and then
 * saves the action back to the same path. Bad arguments return exit code 2 before anything is
 * loaded. An ActionException or WebException prints its message and gives exit code 1, and the
 * action is still saved afterwards. Any other exception ends the program without saving.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using PicasaAction;

namespace HostExample
{
	/// <summary>
	/// Does the host program's part and no more: loads the action from its settings file, runs one
	/// job through the action's own public members, and saves the action.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			// Upload needs the verb, the settings path, an album, a size and at least one file:
			// "upload s.xml Trip Size_800" has only 4 arguments and is rejected.
			if (args.Length < 2 || (args[0] == "upload" && args.Length < 5))
			{
				Console.Error.WriteLine("usage: HostExample.exe login|albums|logout SETTINGS");
				Console.Error.WriteLine("       HostExample.exe upload SETTINGS ALBUM Size_800|Size_1024|Size_1600|Size_2048 FILE...");
				return 2;
			}

			string settings = args[1];
			PicasaActionImpl action = new PicasaActionImpl();
			// With no settings file the action starts from its defaults, and Save at the end
			// creates the file.
			if (File.Exists(settings))
			{
				using (StreamReader reader = new StreamReader(settings))
				{
					action = (PicasaActionImpl)new XmlSerializer(typeof(PicasaActionImpl)).Deserialize(reader);
				}
			}

			int exitCode = 0;
			try
			{
				switch (args[0])
				{
					case "login":
						// The dialog is shown only when CanLogin is false; a null or empty code
						// skips Authenticate, and the status line reports CanLogin again.
						if (!action.CanLogin())
						{
							string code = action.ShowAuthentificationDialog(null);
							if (!string.IsNullOrEmpty(code))
							{
								action.Authenticate(code);
							}
						}
						Console.WriteLine(action.CanLogin() ? "Signed in." : "Not signed in.");
						break;
					case "albums":
						foreach (AlbumInfo album in action.GetAlbumList())
						{
							Console.WriteLine("{0}\t{1}", album.Id, album.Name);
						}
						break;
					case "upload":
						action.AlbumName = args[2];
						// Enum.Parse is case-sensitive here, so "size_800" fails with an
						// ArgumentException, which the catch filter does not take.
						action.ImageSize = (ImageSize)Enum.Parse(typeof(ImageSize), args[3]);
						for (int i = 4; i < args.Length; i++)
						{
							action.AddFile(new ActionFileInfo(args[i]));
						}
						action.ProgressChanged += (sender, e) => Console.WriteLine("{0}%", e.ProgressPercentage);
						Console.CancelKeyPress += (sender, e) =>
						{
							// Setting Cancel keeps the process alive after Ctrl+C, so DoAction can
							// return and Save still runs; the handler runs on another thread while
							// DoAction blocks this one.
							e.Cancel = true;
							action.Cancel();
						};
						action.DoAction();
						break;
					case "logout":
						action.Logout();
						break;
				}
			}
			catch (Exception e) when (e is ActionException || e is WebException)
			{
				Console.Error.WriteLine(e.Message);
				exitCode = 1;
			}

			// Save runs after a caught failure too, so state the action changed before failing is
			// written.
			action.Save(settings);
			return exitCode;
		}
	}
}
