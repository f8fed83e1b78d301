// Stand-in for the Franca engine's File, FileResult and FileResult<T> (written from their callers).
using System;
using System.IO;
using Franca.Png;
using Franca.Text;

namespace Franca
{
    /// <summary>
    /// Loads files from disk. The file is read at once: the result is loaded, and the callback
    /// has run, by the time Load returns.
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Reads the file as T: <see cref="TextFile"/> (UTF-8 text), <see cref="BinaryData"/>
        /// (raw bytes) or <see cref="PngData"/> (a decoded PNG image). A file that cannot be read throws <see cref="FileLoadException"/>.
        /// </summary>
        /// <param name="name">A label for the file, such as the name a script asked for; the
        /// stand-in keeps none.</param>
        public static FileResult<T> Load<T>(string path, Action<FileResult> onLoad = null, string name = null)
        {
            byte[] bytes;
            try
            {
                bytes = System.IO.File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                throw new FileLoadException(path, e is FileNotFoundException || e is DirectoryNotFoundException, e);
            }

            var result = new FileResult<T>((T)Convert(typeof(T), bytes));
            onLoad?.Invoke(result);
            return result;
        }

        private static object Convert(Type type, byte[] bytes)
        {
            if (type == typeof(TextFile))
                return new TextFile(UTF8.FromBinaryData(new BinaryData(bytes), true));
            if (type == typeof(BinaryData))
                return new BinaryData(bytes);
            if (type == typeof(PngData))
            {
                using (var reader = new BinDataStreamReader(new BinaryStream(new BinaryData(bytes))))
                    return PngImage.Read(reader);
            }
            throw new NotSupportedException("File.Load cannot read files as " + type.Name);
        }
    }

    /// <summary>
    /// A file loaded by <see cref="File.Load{T}"/>.
    /// </summary>
    public abstract class FileResult
    {
        public bool Loaded { get; protected set; }
    }

    public class FileResult<T> : FileResult
    {
        public FileResult(T value)
        {
            this.Value = value;
            this.Loaded = true;
        }

        public T Value { get; }
    }
}
