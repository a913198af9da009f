/*
 * A Windows Forms control that lets a host program save the meta of one tag from an opened Halo 2
 * map to a .meta file, or write a .meta file back into that map. The host calls OpenMap first and
 * then LoadTag to choose the tag by its index; both buttons then act on the shared map and tag
 * fields. Results are reported only through the status label. CloseMap closes the map and clears
 * the opened flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Halo2;
using System.IO;

namespace HEPlugin
{
    public class HEPlugin : UserControl
    {
        // Plugin info...
        const string pluginName = "Meta Functions";
        const string pluginAuthor = "Sam Example";
        /// <summary>
        /// TagType returns this array itself, not a copy, so any change a caller makes to it is
        /// seen by later callers.
        /// </summary>
        private string[] pluginTagType = {"vehi", "<fx>", "adl", "ant!", "bipd", "bitm", "bloc", "bsdt", "char", "clwd", "coll", "colo", "cont", 
            "crea", "ctrl", "deca", "effe", "eqip", "egor", "foot", "garb", "gldf", "hlmt", "hudg", "itmc", "jmad", "jpt!", "lens", "ligh", "lsnd", "mach", "matg", "MGS2", 
            "mode", "mulg", "nhdt", "phmo", "pmov", "pphy", "proj", "prt3", "PRTM", "sbsp", "scen", "scnr", "sfx+", "shad", "snde", "skin", "sncl", 
            "snd!", "snmx", "spas", "spk!", "stem", "styl", "sky", "skin", "tdtl", "trak", "udlg", "ugh!", "unic", 
            "vehi", "vrtx", "weap", "wgit", "wgtz", "wigl"};

        bool tmpVal = false;
        bool opened = false;

        private IContainer components;
        private Halo2.MapIndexItem tag;
        private string[] ESEntry;
        private ushort EOffset;
        private uint ESCount;

        private string filename;
        private Halo2.Map map;
        
         public HEPlugin()
        {
            InitializeComponent();
        }

        public bool GetOpened()
        {
            return opened;
        }

        public string GetVersion()
        {
            return Application.ProductVersion;
        }

        public void OpenMap(string fn)
        {
            filename = fn;

            map = new Map();
            map.Open(filename, true, true, false, false, false);
            // The flag is set only after Open returns, so if Open throws, GetOpened still reports
            // false.
            opened = true;
        }

        public void CloseMap()
        {
            // This needs a prior OpenMap; before that, map is null and the call throws.
            map.Close();
            opened = false;
        }

        public string[] TagType()
        {
            return pluginTagType;
        }

        public string PluginName()
        {
            return pluginName;
        }

        public string PluginAuthor()
        {
            return pluginAuthor;
        }

        #region Visual Designer
        private System.Windows.Forms.OpenFileDialog openbox;
        private System.Windows.Forms.SaveFileDialog savebox;
        private System.Windows.Forms.GroupBox Box1;
        private System.Windows.Forms.Button Save;
        private System.Windows.Forms.Button Inject;
        private System.Windows.Forms.Label StatusLbl;

        #endregion

        private void InitializeComponent()
        {
            this.openbox = new System.Windows.Forms.OpenFileDialog();
            this.savebox = new System.Windows.Forms.SaveFileDialog();
            this.Box1 = new System.Windows.Forms.GroupBox();
            this.Inject = new System.Windows.Forms.Button();
            this.Save = new System.Windows.Forms.Button();
            this.StatusLbl = new System.Windows.Forms.Label();
            this.Box1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Box1
            // 
            this.Box1.Controls.Add(this.Inject);
            this.Box1.Controls.Add(this.Save);
            this.Box1.Location = new System.Drawing.Point(8, 8);
            this.Box1.Name = "Box1";
            this.Box1.Size = new System.Drawing.Size(232, 80);
            this.Box1.TabIndex = 7;
            this.Box1.TabStop = false;
            this.Box1.Text = "Meta Functions";
            // 
            // Inject
            // 
            this.Inject.Location = new System.Drawing.Point(8, 48);
            this.Inject.Name = "Inject";
            this.Inject.Size = new System.Drawing.Size(216, 24);
            this.Inject.TabIndex = 7;
            this.Inject.Text = "Inject Meta";
            this.Inject.Click += new System.EventHandler(this.Inject_Click);
            // 
            // Save
            // 
            this.Save.Location = new System.Drawing.Point(8, 16);
            this.Save.Name = "Save";
            this.Save.Size = new System.Drawing.Size(216, 24);
            this.Save.TabIndex = 6;
            this.Save.Text = "Save Meta";
            this.Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // StatusLbl
            // 
            this.StatusLbl.Location = new System.Drawing.Point(8, 88);
            this.StatusLbl.Name = "StatusLbl";
            this.StatusLbl.Size = new System.Drawing.Size(232, 24);
            this.StatusLbl.TabIndex = 8;
            this.StatusLbl.Text = "Must Reload Map For Effects To Take Place";
            // 
            // HEPlugin
            // 
            this.Controls.Add(this.Box1);
            this.Controls.Add(this.StatusLbl);
            this.Name = "HEPlugin";
            this.Size = new System.Drawing.Size(440, 288);
            this.Load += new System.EventHandler(this.HEPlugin_Load);
            this.Box1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void HEPlugin_Load(object sender, EventArgs e)
        {
        }

        public bool LoadTag(int itemNumber)
        {
            // The index must be within map.Index.items, or the lookup throws instead of returning
            // false; the result is true whenever it returns.
            tag = map.Index.items[itemNumber];
            return true;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // Any exception in this block, including a null tag when LoadTag was never called, is
            // caught below and shown only as "Unknown Error!".
            try
            {
                StatusLbl.Text = "Working..";
                savebox.Filter = "Meta Files (*.meta)|*.meta";
                savebox.FileName = "";
                // The dialog's result is ignored; a cancelled dialog is detected because FileName
                // was reset to an empty string above and stays empty.
                savebox.ShowDialog();

                if (savebox.FileName != "")
                {
                    tag.SaveMeta(map.stream, savebox.FileName, map.SecondaryMagic, tag.MetaOffset); 
                }
                else
                {
                    StatusLbl.Text = "Check File!";
                    // Returning here keeps "Check File!" on screen instead of falling through to
                    // "Done!".
                    return;
                }
            }

            catch { StatusLbl.Text = "Unknown Error!"; return; }

            StatusLbl.Text = "Done!";
        }

        private void Inject_Click(object sender, EventArgs e)
        {
            try
            {
                StatusLbl.Text = "Working..";
                openbox.Filter = "Meta Files (*.meta)|*.meta";
                openbox.FileName = "";
                openbox.ShowDialog();

                if (openbox.FileName != "")
                {
                    // OpenOrCreate opens the chosen file, or creates an empty one if it does not
                    // exist.
                    using (FileStream metaFile = new FileStream(openbox.FileName, FileMode.OpenOrCreate))
                    {
                        tag.InjectMeta(map.stream, metaFile, map.SecondaryMagic);
                        metaFile.Close();
                    }
                }

                // Unlike Save_Click, a cancelled dialog also reaches this line and shows "Done!".
                StatusLbl.Text = "Done!";
            }

            catch { StatusLbl.Text = "Unknown Error!"; }
        }
    }
}
