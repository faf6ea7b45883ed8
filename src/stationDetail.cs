/*
 * Shows one bus stop, given by its LID. On load it looks up the stop's name, ID and region in
 * BUS.db, then asks WebClipper for arrival text, using the Seoul fetch when the region is 서울, and
 * puts that text in a read-only box that fills the window. The 돌아가기 menu item closes the window.
 */
#region Using directives

using System;
using System.Data.SQLite;
using System.Windows.Forms;

#endregion

namespace GBus
{
    public class stationDetail : Form
    {
        private string lid;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private TextBox textBox1;

        #region Constructor, Clean up

        public stationDetail(string lid)
        {
            this.lid = lid;
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the stop's name as the title and its bus arrival info, from the Seoul page for a
        /// Seoul stop and from the Gyeonggi page for any other.
        /// </summary>
        private void stationDetail_Load(object sender, EventArgs e)
        {
            string dbpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\BUS.db";
            string id, region;
            using (sqlite sql1 = new sqlite())
            {
                SQLiteDataReader reader1 = sql1.sqlcmd(dbpath, "select name, ID, region from BUSSTOP where LID = @lid", new SQLiteParameter("@lid", lid));
                // If no row has this LID, Read finds nothing and the GetString call below throws,
                // because the reader has no current row.
                reader1.Read();
                this.Text = reader1.GetString(0);
                // ID is stored as an integer and handed to WebClipper as its decimal text, for
                // example 20002 becomes "20002".
                id = reader1.GetInt32(1).ToString();
                region = reader1.GetString(2);
                reader1.Dispose();
            }

            // The reader and connection are already disposed here, so the database is not held
            // open during the web fetch.
            using (WebClipper wc = new WebClipper())
            {
                if (region == "서울")
                    textBox1.Text = wc.getArrInfoSeo(id);
                else
                    textBox1.Text = wc.getArrInfo(id);
            }
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        ///  Required method forDesigner support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "돌아가기";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(240, 268);
            this.textBox1.TabIndex = 0;
            // 
            // stationDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.textBox1);
            this.Menu = this.mainMenu1;
            this.Name = "stationDetail";
            this.Load += new System.EventHandler(this.stationDetail_Load);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
