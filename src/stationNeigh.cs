/*
 * Lists the bus stops near the device's GPS fix, nearest first. On load the form opens the GPS
 * device and starts a 3-second timer. Each tick calls updategps, which shows a waiting message
 * while the fix is poor. Otherwise it queries the BUSSTOP table in BUS.db for stops inside a small
 * box around the fix, computes each stop's distance in metres, inserts the rows in distance order
 * and then stops the timer. The menus read the focused row to open details, overlay a downloaded
 * map, or add a favourite. Closing the form stops the timer and closes the GPS.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Samples.Location;

#endregion

namespace GBus
{
    public class stationNeigh : Form
    {
        /// <summary>
        /// Created in the Load handler, read on every timer tick by updategps, and closed when the
        /// form closes.
        /// </summary>
        public Gps gps = null;
        private IContainer components;
        private MainMenu mainMenu1;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        /// <summary>
        /// Holds each stop's distance in metres as text; updategps parses it back to keep the rows
        /// sorted.
        /// </summary>
        private ColumnHeader dis;
        private ContextMenu nscm;
        private MenuItem menuItem3;
        private MenuItem menuItem4;
        private PictureBox pictureBox1;
        private Timer timer1;
        private MenuItem menuItem5;

        #region Constructor, Clean up

        public stationNeigh()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void nscm_Popup(object sender, EventArgs e)
        {

        }

        private void menuItem3_Click(object sender, EventArgs e)
        {
            try
            {
                // SubItems[3] is the zero-width LID column holding the stop's key. No focused
                // item, or a message row that has only one subitem, throws here and shows the
                // prompt instead.
                stationDetail sd = new stationDetail(listView1.FocusedItem.SubItems[3].Text);
                // Opens the details modally, while the main-menu version in menuItem2_Click opens
                // them modelessly.
                sd.ShowDialog();
            }
            catch
            {
                MessageBox.Show("선택하세요");
            }
        }

        private void menuItem4_Click(object sender, EventArgs e)
        {
            using (WebClipper wc = new WebClipper())
            {
                Bitmap bit1;
                try
                {
                    // The map is requested at the list view's size, because the picture box fills
                    // the same area and covers the list.
                    bit1 = wc.getMap(listView1.FocusedItem.SubItems[3].Text, listView1.Width, listView1.Height);
                }
                catch
                {
                    MessageBox.Show("선택하세요");
                    return;
                }
                if (bit1 == null)
                {
                    MessageBox.Show("지도 다운로드에 실패했습니다");
                    return;
                }

                // Disposes the previous map before replacing it, so repeated map views don't keep
                // old bitmaps alive.
                if (pictureBox1.Image != null)
                    pictureBox1.Image.Dispose();
                pictureBox1.Image = bit1;
                pictureBox1.Visible = true;

            }
        }



        private void menuItem2_Click(object sender, EventArgs e)
        {
            try
            {
                stationDetail sd = new stationDetail(listView1.FocusedItem.SubItems[3].Text);
                sd.Show();
            }
            catch
            {
                MessageBox.Show("선택하세요");
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Tapping the map hides it and shows the list underneath again.
            pictureBox1.Visible = false;
         
        }

        private void stationNeigh_Load(object sender, EventArgs e)
        {
          

            gps = new Gps();
            try
            {
                // If opening fails, only a message is shown; the timer below still starts.
                gps.Open();
               
            }
            catch (Exception)
            {
                MessageBox.Show("Error: could not find GPS device");

            }
          timer1.Interval = 3000;
          timer1.Enabled = true;

        }

        private void stationNeigh_Paint(object sender, PaintEventArgs e)
        {

        }

        private void updategps()
        {
         
            GpsPosition position = gps.GetPosition();

            // On a poor fix the context menu is removed, so its actions can't run on the message
            // rows. The timer stays on, so the next tick tries again.
            if (position.fixType.Equals(FixType.Poor))
            {

                listView1.ContextMenu = null;
                listView1.Items.Clear();

                ListViewItem lv1 = new ListViewItem("GPS수신상태가 불량합니다.");
                listView1.Items.Add(lv1);
                ListViewItem lv2 = new ListViewItem("위성수: "+position.SatellitesInViewCount.ToString()+"/"+position.SatelliteCount.ToString());
                listView1.Items.Add(lv2);

                lv2 = new ListViewItem("잠시만 기다려주세요..");
                listView1.Items.Add(lv2);
                return;
            }

            double lat, lon;
            lat = position.Latitude;
            lon = position.Longitude;

            double fromlat, fromlon, tolat, tolon;

            // The box runs 0.01° either side of the fix.
            fromlat = lat - 0.01;
            fromlon = lon - 0.01;

            tolat = lat +0.01;
            tolon = lon+0.01;

            double dislat, dislon, dis1,dis2;

            // InvariantCulture keeps '.' as the decimal separator in the SQL text. For a fix at
            // 37.50, 127.00 the bounds are 37.49–37.51 and 126.99–127.01, with the edges excluded.
            string sqlstr = "select * from BUSSTOP where LONGITUDE > " + fromlon.ToString(CultureInfo.InvariantCulture) + " AND LONGITUDE < " + tolon.ToString(CultureInfo.InvariantCulture) + " AND LATITUDE > " + fromlat.ToString(CultureInfo.InvariantCulture) + " AND LATITUDE < " + tolat.ToString(CultureInfo.InvariantCulture);

            double dis;
            listView1.Items.Clear();
            listView1.ContextMenu = nscm;

            listView1.BeginUpdate();
            // Expects BUS.db in the same directory as the running assembly.
            string dbpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\BUS.db";
            using (sqlite sql1 = new sqlite())
            {
                System.Data.SQLite.SQLiteDataReader reader1 = sql1.sqlcmd(dbpath, sqlstr);
                while (reader1.Read())
                {

                    // Reader columns: 0 key, 1 name, 2 ID, 3 latitude, 4 longitude, 5 region; row
                    // order is name, region, ID, key, distance.
                    ListViewItem lvi1 = new ListViewItem(reader1.GetString(1));

                    lvi1.SubItems.Add(reader1.GetString(5));
                    lvi1.SubItems.Add(reader1.GetInt32(2).ToString());
                    lvi1.SubItems.Add(reader1.GetInt64(0).ToString());
                    dislon = reader1.GetDouble(4);
                    dislat = reader1.GetDouble(3);

                    // Treats one degree of latitude as 69.1 miles.
                    dis1 = (dislat - lat ) * 69.1 ;
  
                    // A degree of longitude shrinks by cos(latitude); 57.3 converts degrees to
                    // radians.
                    dis2 = (dislon - lon ) * 69.1 * System.Math.Cos(lat / 57.3);
                
                    dis = System.Math.Sqrt(System.Math.Pow(dis1,2)+System.Math.Pow(dis2,2));

                    // Converts miles to metres and rounds to whole metres. A stop 0.001° due north
                    // gives 0.0691 miles, which becomes 111 m.
                    dis = System.Math.Round(dis*1609.344,0);
               
                    lvi1.SubItems.Add(dis.ToString());
                    int index1=0;
                    // Insertion sort: skips past rows with a smaller or equal distance, so ties
                    // keep the reader's order.
                    while (index1<listView1.Items.Count && dis>Convert.ToDouble(listView1.Items[index1].SubItems[4].Text))
                    {
                        index1++;
                    }
                     listView1.Items.Insert(index1,lvi1);
                }
                reader1.Dispose();
            }

            // The timer is stopped after the first good fix, so the list is not refreshed again
            // while the form stays open.
            timer1.Enabled = false;
            listView1.EndUpdate();


        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            updategps();
        }

        private void stationNeigh_Closed(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            gps.Close();
          
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuItem5_Click(object sender, EventArgs e)
        {
            try
            {
                sqlite sq = new sqlite();
                // Saves the focused row's name, ID and key; a missing selection lands in the catch
                // below.
                sq.addfav(listView1.FocusedItem.SubItems[0].Text, listView1.FocusedItem.SubItems[2].Text, listView1.FocusedItem.SubItems[3].Text);
            }
            catch (Exception e1)
            {
                MessageBox.Show("즐겨찾기추가 중 오류가 발생했습니다.\n" + e1.Message);
            }
        }
        #endregion

        #region Clean up

        ///<summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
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
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.dis = new System.Windows.Forms.ColumnHeader();
            this.nscm = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "돌아가기";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "상세정보";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.Add(this.columnHeader1);
            this.listView1.Columns.Add(this.columnHeader2);
            this.listView1.Columns.Add(this.columnHeader3);
            this.listView1.Columns.Add(this.columnHeader4);
            this.listView1.Columns.Add(this.dis);
            this.listView1.ContextMenu = this.nscm;
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(240, 268);
            this.listView1.TabIndex = 7;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "이름";
            this.columnHeader1.Width = 130;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "지역";
            this.columnHeader2.Width = 0;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "ID";
            this.columnHeader3.Width = 50;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "LID";
            this.columnHeader4.Width = 0;
            // 
            // dis
            // 
            this.dis.Text = "거리";
            this.dis.Width = 50;
            // 
            // nscm
            // 
            this.nscm.MenuItems.Add(this.menuItem3);
            this.nscm.MenuItems.Add(this.menuItem4);
            this.nscm.MenuItems.Add(this.menuItem5);
            this.nscm.Popup += new System.EventHandler(this.nscm_Popup);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "상세정보";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "지도보기";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "즐겨찾기에 추가";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(240, 268);
            this.pictureBox1.Visible = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // stationNeigh
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.listView1);
            this.Menu = this.mainMenu1;
            this.Name = "stationNeigh";
            this.Text = "가까운 정류장";
            this.Load += new System.EventHandler(this.stationNeigh_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.stationNeigh_Paint);
            this.Closed += new System.EventHandler(this.stationNeigh_Closed);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
