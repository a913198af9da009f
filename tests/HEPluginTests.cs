/*
 * Builds a small map file in a fresh temp folder for each test, opens it in the plug-in with tag 1
 * loaded, and drives the plug-in's Save and Inject buttons by answering their dialogs from a
 * timer. Tests check the status label and the bytes on disk, and Dispose closes the map if still
 * open, then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HEPlugin.Tests
{
    public class HEPluginTests : IDisposable
    {
        static readonly byte[][] metas = { new byte[] { 1, 1, 1, 1 }, new byte[] { 2, 3, 4, 5, 6, 7, 8, 9 }, new byte[] { 10, 11, 12 } };
        /// <summary>
        /// Metas follow the index at 0x7C, so tag 1's meta, the loaded one, starts after tag 0's
        /// four bytes, at 0x80.
        /// </summary>
        const int tagMetaAt = 0x7C + 4; // header, index, then tag 0's meta

        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string mapFile;
        readonly HEPlugin plugin = new HEPlugin();

        public HEPluginTests()
        {
            Directory.CreateDirectory(folder);
            mapFile = Path.Combine(folder, "test.map");
            using (BinaryWriter w = new BinaryWriter(File.Create(mapFile)))
            {
                // header: index at 0x20, 0x5C bytes long; index: one tag class, three tags
                w.Write(new byte[0x10]); w.Write(0x20); w.Write(0x5C); w.Write(new byte[8]);
                // Index: class count 1 at +0x04 and tag count 3 at +0x18; its 0x20 bytes plus one
                // 12-byte class entry put the tag items at 0x4C.
                w.Write(0); w.Write(1); w.Write(new byte[16]); w.Write(metas.Length); w.Write(0); w.Write(new byte[12]);
                // The library takes SecondaryMagic as this address minus 0x7C, so each tag's
                // address maps back to 0x7C plus its distance from here.
                int address = unchecked((int)0x80000010);
                for (int i = 0; i < metas.Length; i++)
                {
                    // Each item is 16 bytes, so the three items end at 0x7C, where the metas
                    // begin.
                    w.Write(0x69686576); w.Write(i); w.Write(address); w.Write(metas[i].Length);
                    address += metas[i].Length;
                }
                foreach (byte[] meta in metas)
                {
                    w.Write(meta);
                }
            }
            plugin.OpenMap(mapFile);
            plugin.LoadTag(1);
        }

        public void Dispose()
        {
            // One test closes the map itself.
            if (plugin.GetOpened())
            {
                plugin.CloseMap();
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Clicks the button and answers its file dialog with fileName, or cancels it when null.
        /// </summary>
        string Click(string button, string fileName)
        {
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // Keeps ticking until a modal form is open, then stops so the dialog is answered
                // once.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null)
                {
                    return;
                }
                timer.Stop();
                if (fileName == null)
                {
                    ((Button)dialog.CancelButton).PerformClick();
                    return;
                }
                // The file name goes into the first editable drop-down box before accepting.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            ((Button)plugin.Controls.Find(button, true)[0]).PerformClick();
            timer.Dispose();
            // The button's outcome is read from the plug-in's status label.
            return plugin.Controls.Find("StatusLbl", true)[0].Text;
        }

        [Fact]
        public void MapOpensLoadsTagsAndCloses()
        {
            Assert.True(plugin.GetOpened());
            // Index 3 is one past the last of the three tags.
            Assert.ThrowsAny<Exception>(() => plugin.LoadTag(metas.Length));
            plugin.CloseMap();
            Assert.False(plugin.GetOpened());
        }

        [Fact]
        public void SaveMetaWritesTheLoadedTagsMeta()
        {
            string metaFile = Path.Combine(folder, "tag.meta");
            Assert.Equal("Check File!", Click("Save", null));
            Assert.False(File.Exists(metaFile));

            Assert.Equal("Done!", Click("Save", metaFile));
            Assert.Equal(metas[1], File.ReadAllBytes(metaFile));
        }

        [Fact]
        public void InjectMetaReplacesOnlyTheLoadedTagsMeta()
        {
            byte[] before = File.ReadAllBytes(mapFile);
            string metaFile = Path.Combine(folder, "tag.meta");
            File.WriteAllBytes(metaFile, new byte[metas[1].Length + 1]);
            // Nine bytes against the tag's eight: the library throws before writing, so the map
            // stays unchanged.
            Assert.Equal("Unknown Error!", Click("Inject", metaFile));
            Assert.Equal(before, File.ReadAllBytes(mapFile));

            byte[] meta = { 20, 21, 22, 23, 24, 25, 26, 27 };
            File.WriteAllBytes(metaFile, meta);
            Assert.Equal("Done!", Click("Inject", metaFile));
            // Expected file: the original with only tag 1's eight bytes at 0x80 replaced.
            Array.Copy(meta, 0, before, tagMetaAt, meta.Length);
            plugin.CloseMap();
            Assert.Equal(before, File.ReadAllBytes(mapFile));
        }
    }
}
