// Stand-in for the map editor's Halo2 library, which the editor hands to the plug-in and which
// can't be had here: only the members that HEPlugin calls, reading and writing a map file's bytes.
using System.IO;

namespace Halo2
{
    public class Map
    {
        public FileStream stream;
        public MapIndex Index = new MapIndex();
        public int SecondaryMagic;

        /// <summary>
        /// Reads the header and every tag item. The flags choose what else the editor's library
        /// loads and change nothing here.
        /// </summary>
        public void Open(string fileName, bool flag1, bool flag2, bool flag3, bool flag4, bool flag5)
        {
            stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite);
            BinaryReader br = new BinaryReader(stream);

            stream.Position = 0x10;
            int indexOffset = br.ReadInt32();
            int indexSize = br.ReadInt32();
            stream.Position = indexOffset + 0x04;
            int classCount = br.ReadInt32();
            stream.Position = indexOffset + 0x18;
            int tagCount = br.ReadInt32();

            stream.Position = indexOffset + 0x20 + classCount * 12;
            Index.items = new MapIndexItem[tagCount];
            for (int i = 0; i < tagCount; i++)
            {
                br.ReadBytes(8); // class and tag id
                Index.items[i] = new MapIndexItem();
                Index.items[i].MetaOffset = br.ReadInt32();
                Index.items[i].MetaSize = br.ReadInt32();
            }

            SecondaryMagic = unchecked(Index.items[0].MetaOffset - (indexOffset + indexSize));
        }

        public void Close()
        {
            stream.Close();
        }
    }

    public class MapIndex
    {
        public MapIndexItem[] items;
    }

    public class MapIndexItem
    {
        public int MetaOffset;
        public int MetaSize;

        public void SaveMeta(Stream map, string fileName, int magic, int metaOffset)
        {
            map.Position = unchecked(metaOffset - magic);
            File.WriteAllBytes(fileName, new BinaryReader(map).ReadBytes(MetaSize));
        }

        /// <summary>
        /// A meta of another size can't fit without moving other tags, so it throws and writes nothing.
        /// </summary>
        public void InjectMeta(Stream map, Stream meta, int magic)
        {
            if (meta.Length != MetaSize)
            {
                throw new InvalidDataException("The meta is not the tag's size.");
            }

            byte[] bytes = new BinaryReader(meta).ReadBytes(MetaSize);
            map.Position = unchecked(MetaOffset - magic);
            map.Write(bytes, 0, bytes.Length);
            map.Flush();
        }
    }
}
