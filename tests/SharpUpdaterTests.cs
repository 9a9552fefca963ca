/*
 * Tests the updater library against a products list served over HTTP on the loopback address. The
 * tests cover parsing, download failures, version comparison, and the dialogs that UpdateProduct
 * shows. A Windows Forms timer answers each dialog by clicking one of its buttons. Started
 * programs are detected through the record files they leave in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace sharpupdater.tests
{
	/// <summary>
	/// Runs the library against a products list served by an HttpListener on 127.0.0.1; the
	/// update dialogs are answered by a timer on the test's own thread.
	/// </summary>
	public class SharpUpdaterTests
	{
		/// <summary>
		/// Product C's update type "other" is expected to come back as Url, and C has no info
		/// element.
		/// </summary>
		private const string List = "<products><!-- A comment -->"
			+ "<product name=\"A\" version=\"1.10.0\"><update type=\"setup\">http://h/a.exe</update><info type=\"file\">a.txt</info></product>"
			+ "<product name=\"B\" version=\"2.0\"><update type=\"package\">http://h/b.msi</update><info type=\"notes\">Fixes</info></product>"
			+ "<product name=\"C\" version=\"10\"><update type=\"other\">http://h/c</update></product>"
			+ "</products>";

		private static int FreePort()
		{
			// Binding port 0 lets the operating system choose a free port, which is released again
			// so HttpListener can claim it.
			TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			int port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			return port;
		}

		/// <summary>
		/// Serves the body with the status to every request while the tests run; returns its URL.
		/// </summary>
		private static string Serve(int status, string body)
		{
			string url = "http://127.0.0.1:" + FreePort() + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			// The loop never exits and answers every request identically; IsBackground keeps the
			// thread from holding the test process open.
			new Thread(delegate()
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					context.Response.StatusCode = status;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return url;
		}

		[Fact]
		public void GetProductInfoReadsTheNamedProduct()
		{
			SharpUpdater updater = new SharpUpdater(Serve(200, List));
			Product a = updater.GetProductInfo("A");
			Product b = updater.GetProductInfo("B");
			Product c = updater.GetProductInfo("C");
			Assert.Equal("1.10.0", a.Version);
			Assert.Equal(Update.UpdateType.Setup, a.Update.Type);
			Assert.Equal("http://h/a.exe", a.Update.Url);
			Assert.Equal(Info.InfoType.File, a.Info.Type);
			Assert.Equal("a.txt", a.Info.Url);
			Assert.Equal(Update.UpdateType.Package, b.Update.Type);
			Assert.Equal(Info.InfoType.Notes, b.Info.Type);
			Assert.Equal("Fixes", b.Info.Url);
			Assert.Equal(Update.UpdateType.Url, c.Update.Type);
			Assert.Null(c.Info);
			Assert.Null(updater.GetProductInfo("D"));
			// An empty body yields null rather than an exception.
			Assert.Null(new SharpUpdater(Serve(200, "")).GetProductInfo("A"));
		}

		[Fact]
		public void FailedDownloadRaisesUnableToRetrieveVersion()
		{
			Assert.Throws<UnableToRetrieveVersionException>(() => new SharpUpdater(Serve(404, List)).GetProductInfo("A"));
			// Nothing listens on a freshly freed port, so the connection fails and should raise
			// the same exception as a 404.
			Assert.Throws<UnableToRetrieveVersionException>(() => new SharpUpdater("http://127.0.0.1:" + FreePort() + "/").GetProductInfo("A"));
		}

		[Fact]
		public void IsLatestVersionComparesDottedVersionsElseStrings()
		{
			SharpUpdater updater = new SharpUpdater(Serve(200, List));
			Assert.False(updater.IsLatestVersion("A", "1.9.0"));
			Assert.True(updater.IsLatestVersion("A", "1.10.0"));
			Assert.False(updater.IsLatestVersion("D", "1.0"));
			Assert.True(updater.IsLatestVersion("C", "9"));
		}

		/// <summary>
		/// Runs UpdateProduct for a one-product list, clicks the button of the answer in any dialog
		/// and returns the dialog's buttons ("" when none is shown); the stand-ins' records are
		/// cleared first.
		/// </summary>
		private static string UpdateAnswering(string update, string version, DialogResult answer)
		{
			File.Delete(Path.Combine(Path.GetTempPath(), "browser.log"));
			File.Delete(Path.Combine(Path.GetTempPath(), "installer.log"));
			string url = Serve(200, "<products><product name=\"P\" version=\"2.0\">" + update + "</product></products>");
			string buttons = "";
			// A Windows Forms timer ticks on this thread's message loop, which the modal dialog
			// runs, so it can answer the dialog while UpdateProduct blocks.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				if (Application.OpenForms.Count == 0)
					return;
				timer.Stop();
				List<Button> found = new List<Button>();
				foreach (Control control in Application.OpenForms[0].Controls)
					if (control is Button)
						found.Add((Button)control);
				found.ForEach(button => buttons += button.Text + " ");
				// The answer's enum name, for example "Yes", must match a button's text exactly.
				found.Find(button => button.Text == answer.ToString()).PerformClick();
			};
			timer.Start();
			new SharpUpdater(url).UpdateProduct("P", version);
			timer.Dispose();
			return buttons.Trim();
		}

		private static string WaitForRecord(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			// Polls for up to 100 × 100 ms, about 10 seconds; the extra sleep gives the writer
			// time to finish.
			for (int i = 0; i < 100 && !File.Exists(path); i++)
				Thread.Sleep(100);
			Thread.Sleep(100);
			return File.ReadAllText(path).Trim();
		}

		[Fact]
		public void UrlUpdateYesOpensTheDefaultBrowser()
		{
			Assert.Equal("Yes No", UpdateAnswering("<update type=\"url\">http://h/a\"b</update>", "1.0", DialogResult.Yes));
			// The double quote in the listed URL is expected to reach the browser escaped as %22.
			Assert.Equal("http://h/a%22b", WaitForRecord("browser.log"));
		}

		[Fact]
		public void SetupUpdateYesStartsTheDownloadedInstaller()
		{
			string installer = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer.exe")).AbsoluteUri;
			UpdateAnswering("<update type=\"setup\">" + installer + "</update>", "1.0", DialogResult.Yes);
			Assert.Equal(Path.Combine(Path.GetTempPath(), "installer.exe"), WaitForRecord("installer.log"));
		}

		[Fact]
		public void NoAndLatestVersionStartNothing()
		{
			Assert.Equal("Yes No", UpdateAnswering("<update type=\"url\">http://h/</update>", "1.0", DialogResult.No));
			// Version 2.0 equals the listed version, so no dialog appears and the button list is
			// empty.
			Assert.Equal("", UpdateAnswering("<update type=\"url\">http://h/</update>", "2.0", DialogResult.Yes));
			// The pause gives any wrongly started browser time to write its record.
			Thread.Sleep(1000);
			Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "browser.log")));
		}

		[Fact]
		public void OutdatedWithoutUpdateShowsTheUpdateMessage()
		{
			// An empty update element leaves an outdated product with nothing to install, so only
			// an OK message is expected.
			Assert.Equal("OK", UpdateAnswering("", "1.0", DialogResult.OK));
		}
	}
}
