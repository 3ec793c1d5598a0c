// Part of the Android stand-in: the byte stream between the phone and an attached USB accessory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android.Hardware.Usb
{
    /// <summary>
    /// A one-way pipe: writes queue bytes, a read takes what is queued, waiting up to ReadTimeout
    /// and returning 0 when nothing came.
    /// </summary>
    public class BytePipe : Stream
    {
        private readonly Queue<byte> bytes = new Queue<byte>();

        public override int ReadTimeout { get; set; } = 50;

        public override bool CanTimeout => true;

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                if (bytes.Count == 0)
                {
                    Monitor.Wait(bytes, ReadTimeout);
                }
                int read = 0;
                while (read < count && bytes.Count > 0)
                {
                    buffer[offset + read++] = bytes.Dequeue();
                }
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                for (int i = 0; i < count; i++)
                {
                    bytes.Enqueue(buffer[offset + i]);
                }
                Monitor.PulseAll(bytes);
            }
        }

        public override void Flush()
        {
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
