/*
 * Holds a product's info entry from the version file: its kind (url, file or notes) and the
 * element's text.
 */
using System;

namespace sharpupdater
{
	public class Info
	{
		public enum InfoType
		{
			Url,
			File,
			Notes
		}

		private InfoType type;
		public InfoType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		private string url;
		public string Url
		{
			get { return this.url; }
			set { this.url = value; }
		}

		public Info(InfoType type, string url)
		{
			this.Type = type;
			this.Url = url;
		}
	}
}
