// Stand-in for the Java types of Mono.Android: only the members the project calls.
using System.IO;

namespace Java.Lang
{
    public class Object
    {
        public static explicit operator string(Object value)
        {
            return value?.ToString();
        }
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }

    /// <summary>
    /// An open descriptor over the byte streams of a device: what it sends and what it is sent.
    /// </summary>
    public class FileDescriptor : Java.Lang.Object
    {
        private readonly System.Func<bool> attached;

        internal FileDescriptor(Stream input, Stream output, System.Func<bool> attached)
        {
            Input = input;
            Output = output;
            this.attached = attached;
        }

        internal Stream Input { get; }

        internal Stream Output { get; }

        internal bool Closed { get; set; }

        public bool Valid()
        {
            return !Closed && attached();
        }
    }

    public class FileInputStream : Java.Lang.Object
    {
        private readonly FileDescriptor descriptor;

        public FileInputStream(FileDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        /// <summary>
        /// What the device has sent; 0 when it sent nothing within the stream's read timeout.
        /// </summary>
        public int Read(byte[] buffer)
        {
            return descriptor.Input.Read(buffer, 0, buffer.Length);
        }

        public void Close()
        {
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileDescriptor descriptor;

        public FileOutputStream(FileDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        public void Write(byte[] buffer)
        {
            descriptor.Output.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            descriptor.Output.Flush();
        }

        public void Close()
        {
        }
    }
}
