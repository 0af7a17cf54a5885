// Stand-in for FishNet's serializers: Writer/Reader byte buffers and the GenericWriter/GenericReader registries.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace FishNet.Serializing
{
    public class Writer
    {
        private byte[] buffer = new byte[64];

        private int length;

        public void WriteInt32(int value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
        }

        public void WriteSingle(float value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
        }

        public void WriteUInt8Unpacked(byte value)
        {
            Reserve(1)[0] = value;
        }

        /// <summary>Writes the UTF-8 byte count (-1 for null) and the bytes.</summary>
        public void WriteString(string value)
        {
            if (value == null)
            {
                WriteInt32(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt32(bytes.Length);
            bytes.CopyTo(Reserve(bytes.Length));
        }

        /// <summary>Writes a value with the writer that GenericWriter&lt;T&gt;.SetWrite registered.</summary>
        public void Write<T>(T value)
        {
            Action<Writer, T> write = GenericWriter<T>.Write;
            if (write == null) throw new InvalidOperationException("No writer is registered for " + typeof(T).FullName + ".");
            write(this, value);
        }

        public byte[] ToArray() => buffer.AsSpan(0, length).ToArray();

        private Span<byte> Reserve(int count)
        {
            if (length + count > buffer.Length) Array.Resize(ref buffer, Math.Max(buffer.Length * 2, length + count));
            Span<byte> span = buffer.AsSpan(length, count);
            length += count;
            return span;
        }
    }

    public class Reader
    {
        private readonly byte[] data;
        private int position;

        public Reader(byte[] data)
        {
            this.data = data ?? Array.Empty<byte>();
        }

        public int ReadInt32() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        public float ReadSingle() => BinaryPrimitives.ReadSingleLittleEndian(Take(4));
        public byte ReadUInt8Unpacked() => Take(1)[0];

        public string ReadString()
        {
            int length = ReadInt32();
            if (length < 0) return null;
            return Encoding.UTF8.GetString(Take(length));
        }

        /// <summary>Reads a value with the reader that GenericReader&lt;T&gt;.SetRead registered.</summary>
        public T Read<T>()
        {
            Func<Reader, T> read = GenericReader<T>.Read;
            if (read == null) throw new InvalidOperationException("No reader is registered for " + typeof(T).FullName + ".");
            return read(this);
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count > data.Length - position) throw new EndOfStreamException("Read of " + count + " bytes past the end of the data.");
            ReadOnlySpan<byte> span = data.AsSpan(position, count);
            position += count;
            return span;
        }
    }

    public static class GenericWriter<T>
    {
        internal static Action<Writer, T> Write { get; private set; }

        public static void SetWrite(Action<Writer, T> value) => Write = value;
    }

    public static class GenericReader<T>
    {
        internal static Func<Reader, T> Read { get; private set; }

        public static void SetRead(Func<Reader, T> value) => Read = value;
    }
}
