using System;
using System.IO;
using System.Reflection;

namespace PG04Console
{
    class PGApp
    {
        protected static string name = "PowerGrid 0.4kV";
        protected static string currentFileName = "";
        /// <summary>
        /// Holds the grid that the whole run works on; loadFromFile replaces this reference instead
        /// of filling the existing object. Init replaces it with a fresh unnamed feeder built from
        /// the same default arguments.
        /// </summary>
        public static PowerGrid currentPGInstance = new PowerGrid();

        public static void Init ()
        {
            currentPGInstance = new PowerGrid();
        }

        public static string getName ()
        {
            return name;
        }

        public static void setCurrentFileName (string fileName)
        {
            currentFileName = fileName;
        }

        public static string getCurrentFileName ()
        {
            return currentFileName;
        }

        /// <summary>
        /// CodeBase is a URI, so it is passed through Uri to get a local file-system directory
        /// path.
        /// </summary>
        public static string getPath()
        {
            return new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
        }

    }
}
