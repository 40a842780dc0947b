using System.IO;
using System.Text;

namespace GarnoVik.MemStream
{
    /// <summary>
    /// A recorded stream of values: ints, floats and strings written one after the other, and read
    /// back in the same order. LogAssertValue reads the next value and, when it differs from the value
    /// now, writes one line (label, recorded value, value now) to the log it is given.
    /// </summary>
    public class TMemoryStream
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;
        private readonly BinaryReader reader;

        /// <summary>An empty stream to write to.</summary>
        public TMemoryStream()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream, Encoding.UTF8);
            reader = new BinaryReader(stream, Encoding.UTF8);
        }

        /// <summary>A stream holding recorded bytes, read from the start.</summary>
        public TMemoryStream(byte[] recorded) : this()
        {
            stream.Write(recorded, 0, recorded.Length);
            stream.Position = 0;
        }

        public void WriteInt(int value) { writer.Write(value); }
        public void WriteFloat(float value) { writer.Write(value); }
        public void WriteString(string value) { writer.Write(value ?? string.Empty); }

        public int ReadInt() { return reader.ReadInt32(); }
        public float ReadFloat() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }

        public bool LogAssertValue(int value, string label, StringBuilder log)
        {
            if (isAtEnd(label, value, log)) return false;
            return check(ReadInt(), value, label, log);
        }

        public bool LogAssertValue(float value, string label, StringBuilder log)
        {
            if (isAtEnd(label, value, log)) return false;
            return check(ReadFloat(), value, label, log);
        }

        public bool LogAssertValue(string value, string label, StringBuilder log)
        {
            if (isAtEnd(label, value, log)) return false;
            return check(ReadString(), value ?? string.Empty, label, log);
        }

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray() { return stream.ToArray(); }

        private bool isAtEnd(string label, object value, StringBuilder log)
        {
            if (stream.Position < stream.Length) return false;
            log.Append(label).Append(": nothing recorded, now ").Append(value).AppendLine();
            return true;
        }

        private static bool check<T>(T recorded, T now, string label, StringBuilder log)
        {
            if (Equals(recorded, now)) return true;
            log.Append(label).Append(": recorded ").Append(recorded).Append(", now ").Append(now).AppendLine();
            return false;
        }
    }
}
