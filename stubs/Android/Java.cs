// Stand-in for Java.IO and Java.Net (Mono.Android's Java bindings): File, FileOutputStream and
// IOException over the machine's real files, and a URL type for Java.Net.
using System;
using System.IO;

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class File
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(string parent, string child)
        {
            Path = System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent.Path, child)
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        /// <summary>Creates the empty file; false when it already exists.</summary>
        public bool CreateNewFile()
        {
            try
            {
                using (new FileStream(Path, FileMode.CreateNew))
                {
                }
                return true;
            }
            catch (System.IO.IOException) when (System.IO.File.Exists(Path))
            {
                return false;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new IOException(e.Message, e);
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                    System.IO.File.Delete(Path);
                else if (Directory.Exists(Path))
                    Directory.Delete(Path);
                else
                    return false;
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public override string ToString() => Path;
    }

    public class FileOutputStream : IDisposable
    {
        readonly FileStream stream;

        public FileOutputStream(File file)
        {
            try
            {
                stream = new FileStream(file.Path, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message, e);
            }
        }

        public void Write(byte[] buffer)
        {
            try
            {
                stream.Write(buffer, 0, buffer.Length);
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        public void Close() => stream.Dispose();

        public void Dispose() => stream.Dispose();
    }
}

namespace Java.Net
{
    public class URL
    {
        readonly Uri uri;

        public URL(string spec)
        {
            if (!Uri.TryCreate(spec, UriKind.Absolute, out uri))
                throw new MalformedURLException("no protocol: " + spec);
        }

        public string Protocol => uri.Scheme;
        public string Host => uri.Host;
        public string Path => uri.AbsolutePath;

        public override string ToString() => uri.OriginalString;
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message)
        {
        }
    }
}
