/*
 * Writes XNB asset files into a fresh temporary folder for the content reader tests. The layout is
 * a header, a type reader table, a shared resource count, then the caller's body, with the total
 * file size patched in last.
 */
using System;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Writes a small uncompressed XNB file (MonoGame's layout) for the readers under test.
    /// </summary>
    public static class XnbFile
    {
        public static string NewFolder()
        {
            // A GUID-named folder keeps each test's assets apart.
            string folder = Path.Combine(Path.GetTempPath(), "xnb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <param name="body">Writes the primary object (reader index, data), then each shared resource.</param>
        public static void Write(string folder, string assetName, string[] readers, int sharedResourceCount, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            // The signature comes first, then version byte 5 and flags byte 0, meaning
            // uncompressed, then an int placeholder for the size.
            writer.Write(Encoding.ASCII.GetBytes("XNBd"));
            writer.Write((byte)5);
            writer.Write((byte)0);
            writer.Write(0);
            writer.Write7BitEncodedInt(readers.Length);
            foreach (string reader in readers)
            {
                // Each reader is its type name as a length-prefixed string, followed by an int
                // version of 0.
                writer.Write(reader);
                writer.Write(0);
            }
            writer.Write7BitEncodedInt(sharedResourceCount);
            body(writer);
            // The size counts the whole file, so it can only be written after the body. Offset 6
            // follows the four signature bytes and the two single bytes.
            writer.Seek(6, SeekOrigin.Begin);
            writer.Write((int)stream.Length);
            File.WriteAllBytes(Path.Combine(folder, assetName + ".xnb"), stream.ToArray());
        }

        public static void WriteVector(BinaryWriter writer, params float[] components)
        {
            // Floats are written in order as 4-byte singles, matching the component order of
            // vectors and bounding boxes.
            foreach (float component in components)
                writer.Write(component);
        }
    }
}
