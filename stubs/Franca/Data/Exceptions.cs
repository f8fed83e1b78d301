// Stand-in for the Franca engine's exception types (written from their callers).
using System;

namespace Franca
{
    /// <summary>Thrown when text such as JSON is not in the expected format.</summary>
    public class InvalidFormatException : Exception
    {
        public InvalidFormatException(string message) : base(message) { }
    }

    /// <summary>Thrown when a JSON value is looked up by a key or index it does not have.</summary>
    public class JsonIndexException : Exception
    {
        public JsonIndexException(string message) : base(message) { }
    }

    /// <summary>Thrown when a type lacks what reflection-based code needs from it.</summary>
    public class TypeReflectionException : Exception
    {
        public TypeReflectionException(string message) : base(message) { }
    }

    /// <summary>Thrown by <see cref="File.Load{T}"/> when a file cannot be read.</summary>
    public class FileLoadException : Exception
    {
        public FileLoadException(string path, bool fileNotFound, Exception inner)
            : base((fileNotFound ? "File not found: '" : "Could not load file '") + path + "'", inner)
        {
            Path = path;
            FileNotFound = fileNotFound;
        }

        public string Path { get; }

        public bool FileNotFound { get; }
    }
}
