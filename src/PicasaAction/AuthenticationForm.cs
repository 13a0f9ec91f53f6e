/*
 * A fixed-size Windows Forms dialog for OAuth 2 sign-in. It builds the authorization address from
 * Con's auth endpoint, the decoded client id, a localhost redirect and the Picasa scope. It shows
 * that address as a link that opens in the browser, and it collects the code the user pastes. OK
 * and Cancel set DialogResult, and Enter and Escape press them, so the caller reads
 * AuthentificationCode after ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Mivolix.Action;

namespace PicasaAction
{
	/// <summary>
	/// 로그인 대화상자. 링크가 브라우저에서 Google 로그인 페이지를 열고, 사용자는 로그인이 준
	/// 코드를 입력란에 붙여 넣는다.
	/// </summary>
	public class AuthenticationForm : Form
	{
		#region FIELDS

		private LinkLabel m_SignInLink;
		private TextBox m_CodeTextBox;

		#endregion FIELDS

		#region Construction

		public AuthenticationForm()
		{
			string uri = Con.AuthenticationURI_OAuth2Auth
				+ "?client_id=" + Uri.EscapeDataString(ClientInfo.ClientId.Decrypt_AES())
				+ "&redirect_uri=" + Uri.EscapeDataString("http://localhost")
				+ "&response_type=code&scope=" + Uri.EscapeDataString(Con.PicasaScope);

			Text = "Picasa Web Albums";
			ClientSize = new Size(520, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;

			Label label = new Label();
			label.Text = "Open the sign-in page, sign in and paste the code that it gives:";
			label.SetBounds(10, 10, 500, 20);

			m_SignInLink = new LinkLabel();
			// Without this, an '&' in the address would be read as an access-key marker and
			// hidden.
			m_SignInLink.UseMnemonic = false;
			m_SignInLink.Text = uri;
			m_SignInLink.SetBounds(10, 32, 500, 50);
			m_SignInLink.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
			{
				try
				{
					// On .NET Framework, Process.Start with a URL goes through the shell and opens
					// the default browser.
					Process.Start(uri);
				}
				catch (Win32Exception)
				{
					// No browser here: the address stays on the link for the user to open.
				}
			};

			m_CodeTextBox = new TextBox();
			m_CodeTextBox.SetBounds(10, 90, 500, 24);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(330, 130, 85, 28);

			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(425, 130, 85, 28);

			Controls.AddRange(new Control[] { label, m_SignInLink, m_CodeTextBox, ok, cancel });
			// Focus starts in the code box, so the user can paste and press Enter straight away.
			ActiveControl = m_CodeTextBox;
			AcceptButton = ok;
			CancelButton = cancel;
		}

		#endregion Construction

		#region PROPERTIES

		/// <summary>
		/// 사용자가 입력한 인증 코드.
		/// </summary>
		public string AuthentificationCode
		{
			// Trim drops spaces and line breaks picked up when copying the code from the browser.
			get { return m_CodeTextBox.Text.Trim(); }
		}

		#endregion PROPERTIES
	}
}
