using System;
using sharpupdater;

namespace example
{
	/// <summary>
	/// Looks up a product in the list at a URL, checks the version in use and offers the update.
	/// Arguments: the list's URL, the product's name, the version in use.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			SharpUpdater updater = new SharpUpdater(args[0]);
			Product product = updater.GetProductInfo(args[1]);
			if (product == null)
			{
				Console.WriteLine(args[1] + " is not listed.");
			}
			else
			{
				Console.WriteLine(product.Name + ", latest version " + product.Version);
				if (product.Update != null)
					Console.WriteLine("update: " + product.Update.Type + " " + product.Update.Url);
				if (product.Info != null)
					Console.WriteLine("info: " + product.Info.Type + " " + product.Info.Url);
			}

			if (updater.IsLatestVersion(args[1], args[2]))
				Console.WriteLine(SharpUpdater.DefaultLatestVersionMessage);
			else
				Console.WriteLine(args[2] + " is not the latest version.");
			updater.UpdateProduct(args[1], args[2]);
		}
	}
}
