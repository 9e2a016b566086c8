using System.IO;
using UnityEngine;

namespace Ixbelor.Utils
{
    /// <summary>
    /// Stream copies and the binary form of vectors and rotations: three or four floats, x first.
    /// </summary>
    public static class BinaryUtils
    {
        /// <summary>
        /// Copies the rest of a stream into memory, rewound to its start.
        /// </summary>
        public static MemoryStream CopyToMemoryStream(Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Reads what BinaryWriter.Write7BitEncodedInt wrote.
        /// </summary>
        public static int MyRead7BitEncodedInt(this BinaryReader reader) => reader.Read7BitEncodedInt();

        public static Vector3 ReadVector3(this BinaryReader reader) =>
            new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public static Quaternion ReadQuaternion(this BinaryReader reader) =>
            new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public static void Write(this BinaryWriter writer, Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public static void Write(this BinaryWriter writer, Quaternion value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
            writer.Write(value.w);
        }
    }
}
