/*
 * Holds one product parsed from the version file: its name and latest version string, plus Update
 * and Info entries that stay null when the product element has no update or info child.
 */
using System;

namespace sharpupdater
{
    public class Product
    {
        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private string version;
        public string Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        private Update update;
        public Update Update
        {
            get { return this.update; }
            set { this.update = value; }
        }

        private Info info;
        public Info Info
        {
            get { return this.info; }
            set { this.info = value; }
        }

        public Product(string name, string version)
        {
            this.Name = name;
            this.Version = version;
        }
    }
}
