// Stand-in for the maker's engine, which is not available: the console's save device, here a file
// under the user's data folder ($XDG_DATA_HOME or ~/.local/share).
using System;
using System.IO;

namespace Maximinus
{
    public static class Storage
    {
        private const string FileName = "save.dat";
        private static string folder;

        public static void Initialize(string containerName)
        {
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            folder = Path.Combine(dataHome, containerName);
        }

        /// <summary>
        /// Throws when there is no save or it is shorter than expectedSize, as a missing save does.
        /// </summary>
        public static byte[] Load(int expectedSize, out int size)
        {
            byte[] data = File.ReadAllBytes(Path.Combine(folder, FileName));
            if (data.Length < expectedSize)
                throw new InvalidDataException("save is shorter than " + expectedSize + " bytes");
            size = data.Length;
            return data;
        }

        public static void Save(byte[] data)
        {
            Directory.CreateDirectory(folder);
            // Written beside and moved over, so a crash never leaves half a save.
            string path = Path.Combine(folder, FileName);
            File.WriteAllBytes(path + ".tmp", data);
            File.Move(path + ".tmp", path, true);
        }
    }
}
