/*
 * Checks a product's version against an XML list fetched from Url and, when it is outdated, offers
 * the update. GetLatestVersionFile downloads the list, GetProductInfos parses it into Product
 * objects, GetProductInfo picks one by name and IsLatestVersion compares versions. Nothing is
 * cached, so each call downloads the list again; UpdateProduct downloads it twice before it opens
 * a browser or downloads and starts the update file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace sharpupdater
{
	public class SharpUpdater
	{
		/// <summary>
		/// Public and writable, so a caller can change these texts; UpdateProduct shows the update
		/// question and the update message.
		/// </summary>
		public static string DefaultLatestVersionMessage = "Congratulations, you are running the latest version.";
		public static string DefaultUpdateMessage = "You are running an outdated version. Please update to latest version.";
		public static string DefaultUpdateQuestion = "You are running an outdated version. Would you like to update?";

		private string url;
		public string Url
		{
			get { return this.url; }
			set { this.url = value; }
		}

		private Update updateInfo;
		public Update UpdateInfo
		{
			get { return this.updateInfo; }
			set { this.updateInfo = value; }
		}

		public SharpUpdater(string url)
		{
			this.Url = url;
		}

		private string GetLatestVersionFile()
		{
			string file = String.Empty;
		
			try
			{
				// Uses the system default proxy with the current user's credentials; network
				// failures surface as UnableToRetrieveVersionException, and a non-OK status leaves
				// the result empty.
				WebRequest request = WebRequest.Create(this.Url);
				request.Proxy = WebRequest.DefaultWebProxy;
				request.Proxy.Credentials = CredentialCache.DefaultCredentials;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						Stream receiveStream = response.GetResponseStream();
						TextReader readStream = new StreamReader(receiveStream);
						file = readStream.ReadToEnd();
						readStream.Close();
					}
				}
			}
			catch (WebException exc)
			{
				throw new UnableToRetrieveVersionException(exc.Message);
			}

			return file;
		}

		private List<Product> GetProductInfos()
		{
			List<Product> productsInfo = new List<Product>();

			XmlDocument xdoc = new XmlDocument();
			// Without a resolver the parser does not fetch external DTDs or entities named in the
			// downloaded XML.
			xdoc.XmlResolver = null;
			string file = this.GetLatestVersionFile();

			// An empty download yields null rather than an empty list, and GetProductInfo passes
			// that null on.
			if (String.IsNullOrEmpty(file))
				return null;

			xdoc.LoadXml(file);

			// Only a top-level element named products is read; any other root gives an empty list.
			foreach (XmlNode node in xdoc.ChildNodes)
			{
				if (node.Name == "products")
				{
					foreach (XmlNode productNode in node.ChildNodes)
					{
						if (productNode.NodeType != XmlNodeType.Element)
							continue;

						// Each product element needs name and version attributes; a missing one
						// makes this line throw.
						Product productInfo = new Product(productNode.Attributes["name"].Value, productNode.Attributes["version"].Value);
						productsInfo.Add(productInfo);
						
						// If a product has several update or info children, the last one of each
						// kind wins.
						foreach (XmlNode productDetailsNode in productNode.ChildNodes)
						{
							switch (productDetailsNode.Name)
							{
								case "update":
									// Unknown, unlisted or missing type values fall back to Url.
									Update.UpdateType updateType = Update.UpdateType.Url;
									switch (productDetailsNode.Attributes["type"]?.Value)
									{
										case "setup":
											updateType = Update.UpdateType.Setup;
											break;
										case "package":
											updateType = Update.UpdateType.Package;
											break;
									}
									productInfo.Update = new Update(updateType, productDetailsNode.InnerText);
									break;
								case "info":
									Info.InfoType infoType = Info.InfoType.Url;
									switch (productDetailsNode.Attributes["type"]?.Value)
									{
										case "file":
											infoType = Info.InfoType.File;
											break;
										case "notes":
											infoType = Info.InfoType.Notes;
											break;
									}
									productInfo.Info = new Info(infoType, productDetailsNode.InnerText);
									break;
							}
						}
					}
				}
			}

			return productsInfo;
		}

		public Product GetProductInfo(string productName)
		{
			List<Product> productsInfo = this.GetProductInfos();
			if (productsInfo == null)
				return null;

			foreach (Product productInfo in productsInfo)
			{
				// Case-sensitive match; the first product with this name is returned.
				if (productInfo.Name == productName)
				{
					return productInfo;
				}
			}

			return null;
		}

		public bool IsLatestVersion(string productName, string version)
		{
			bool isLatestVersion = false;

			Product info = this.GetProductInfo(productName);
			if (info != null)
			{
				Version latestVersion, currentVersion;
				// Compares numerically when both strings parse, so latest 1.10 against current 1.9
				// compares 10 with 9 and reports not latest; otherwise it falls back to a
				// culture-sensitive string comparison.
				if (System.Version.TryParse(info.Version, out latestVersion) && System.Version.TryParse(version, out currentVersion))
					isLatestVersion = latestVersion.CompareTo(currentVersion) <= 0;
				else
					isLatestVersion = info.Version.CompareTo(version) <= 0;
			}

			return isLatestVersion;
		}

		public void UpdateProduct(string productName, string version)
		{
			// An outdated product and an unlisted one both get here, but only a listed product is
			// acted on.
			if (!this.IsLatestVersion(productName, version))
			{
				Product info = this.GetProductInfo(productName);
				if (info != null)
				{
					if (info.Update != null)
					{
						DialogResult result = MessageBox.Show(SharpUpdater.DefaultUpdateQuestion, "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
						if (result == DialogResult.Yes)
						{
							switch (info.Update.Type)
							{
								case Update.UpdateType.Url:
									Process browserProcess = new Process();
									browserProcess.StartInfo.FileName = this.GetDefaultBrowserPath();
									// Quoting keeps the URL a single argument, and embedded quotes
									// are percent-encoded so they cannot end it early.
									browserProcess.StartInfo.Arguments = "\"" + info.Update.Url.Replace("\"", "%22") + "\"";
									browserProcess.Start();
									break;
								case Update.UpdateType.Setup:
								case Update.UpdateType.Package:
									// Downloads the file into the temp folder under its own name
									// and starts it through its file association.
									string setupPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(info.Update.Url).LocalPath));
									WebClient client = new WebClient();
									client.DownloadFile(info.Update.Url, setupPath);
									Process.Start(setupPath);
									break;
							}
						}
					}
					else
					{
						// The product is listed but has no update element, so the user is only
						// told to update.
						MessageBox.Show(SharpUpdater.DefaultUpdateMessage, "Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
			}
		}

		private string GetDefaultBrowserPath()
		{
			// The key's default value holds a command line such as "C:\app\browser.exe" "%1";
			// splitting on quote characters and taking index 1 returns the text inside the first
			// pair of quotes.
			string urlAssociation = @"htmlfile\shell\open\command";
			using (RegistryKey browserKey = Registry.ClassesRoot.OpenSubKey(urlAssociation, false))
			{
				// Get browser path
				return ((string)browserKey.GetValue(null, null)).Split('"')[1];
			}
		}
	}
}
