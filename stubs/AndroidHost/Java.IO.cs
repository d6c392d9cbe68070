// Stand-in for Java.IO (File on the real file system), Java.Nio (a ByteBuffer over a byte array, as an image plane
// hands it out) and the imported-only Java.Net and Java.Sql.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>The path as Java keeps it: repeated separators joined and a trailing one dropped.</summary>
        public File(string pathname)
        {
            string p = Regex.Replace(pathname, "/+", "/");
            Path = p.Length > 1 ? p.TrimEnd('/') : p;
        }

        public string Path { get; }
        public string Name => Path.Substring(Path.LastIndexOf('/') + 1);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists()) return false;
            try { Directory.CreateDirectory(Path); return true; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        public override string ToString() => Path;
    }
}

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        internal int position;
        public abstract int Capacity();
        public int Remaining() => Capacity() - position;
    }

    public class ByteBuffer : Buffer
    {
        internal readonly byte[] array;
        private ByteBuffer(byte[] array) { this.array = array; }
        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);
        public override int Capacity() => array.Length;
    }
}

namespace Java.Net { public static class URLEncoder { } }

namespace Java.Sql { public static class DriverManager { } }
