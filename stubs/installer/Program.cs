// Stand-in for a product's setup program: it installs nothing; it prints and records, in
// installer.log in the temp folder, the place it ran from.
using System;
using System.IO;

namespace installer
{
	/// <summary>
	/// Started by SharpUpdater.UpdateProduct after it downloads a setup or package update.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			string location = typeof(Program).Assembly.Location;
			Console.WriteLine("installer: ran " + location);
			File.WriteAllText(Path.Combine(Path.GetTempPath(), "installer.log"), location);
		}
	}
}
