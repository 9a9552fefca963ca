using System;

namespace sharpupdater
{
	/// <summary>
	/// Describes where an update comes from; SharpUpdater opens a Url in the default browser and
	/// downloads and starts a Setup or Package.
	/// </summary>
	public class Update
	{
		public enum UpdateType
		{
			Url,
			Setup,
			Package
		}

		private UpdateType type;
		public UpdateType Type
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

		/// <summary>
		/// Url holds the element's inner text, whatever the type.
		/// </summary>
		public Update(UpdateType type, string url)
		{
			this.Type = type;
			this.Url = url;
		}
	}
}
