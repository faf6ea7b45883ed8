/*
 * xUnit tests that drive a real stationNeigh window. A static constructor starts busServer on port
 * 18080. Each test routes WebRequest through busServer as a proxy, sets GPS_POSITION for Gps,
 * shows the form and pumps messages until the list fills. Parallel runs are off because the tests
 * share the process-wide proxy, the environment variable and Application.OpenForms.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GBus.Tests
{
    public class stationNeighTests
    {
        // README의 예제 위치: 수원역(남서쪽 14m)부터 네 정류장, 북문은 범위 밖
        const string position = "37.2701,127.0101";
        const string server = "http://127.0.0.1:18080";

        static stationNeighTests()
        {
            // IsBackground lets the test process exit even though Main loops forever accepting
            // clients.
            new Thread(() => busServer.Main(new[] { "18080" })) { IsBackground = true }.Start();
        }

        // 프로그램처럼 창을 띄우고, 3초 타이머가 목록을 채울 때까지 메시지를 돌린다
        static stationNeigh open(string gps, string proxy = server)
        {
            // Requests that use the default proxy now go to this address, so they reach busServer.
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("GPS_POSITION", gps);
            stationNeigh form = new stationNeigh();
            form.Show();
            // If the list stays empty, pump gives up after six seconds and the form is returned
            // anyway, so the assertions fail rather than hang.
            pump(() => list(form).Items.Count > 0);
            return form;
        }

        /// <summary>
        /// Runs queued messages every 20 ms so the form's timers fire, and stops as soon as done is
        /// true or after six seconds at most.
        /// </summary>
        static void pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(6);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        static ListView list(Form form)
        {
            return form.Controls.OfType<ListView>().Single();
        }

        static string[] column(ListView lv, int index)
        {
            return lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[index].Text).ToArray();
        }

        // 상세정보(메인 메뉴)로 연 창의 제목과 도착정보
        static string[] details(stationNeigh form, int row)
        {
            list(form).FocusedItem = list(form).Items[row];
            form.Menu.MenuItems[1].PerformClick();
            // The detail window must be open with its text set once PerformClick returns; Single
            // throws otherwise.
            stationDetail detail = Application.OpenForms.OfType<stationDetail>().Single();
            string[] shown = { detail.Text, detail.Controls.OfType<TextBox>().Single().Text };
            detail.Menu.MenuItems[0].PerformClick();
            return shown;
        }

        // 클릭 중에 뜬 메시지 상자를 닫고, 떴었는지 돌려준다
        static bool messageShown(MenuItem item)
        {
            bool shown = false;
            // A Forms timer ticks on this thread, so it fires only while the click handler's
            // message box runs its own modal loop. Each tick closes any open box, found by its
            // type name.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // ToArray copies the list first, since closing a form removes it from OpenForms
                // during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    shown = true;
                    box.Close();
                }
            };
            timer.Start();
            item.PerformClick();
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void NearbyStopsAreListedNearestFirstInMetres()
        {
            using (stationNeigh form = open(position))
            {
                ListView lv = list(form);
                Assert.Equal(new[] { "수원역", "매산로입구", "시청앞", "중앙시장" }, column(lv, 0));
                // Column 4 holds distances in whole metres, rising with the order of the names.
                // Column 3 numbers the rows from 1.
                Assert.Equal(new[] { "14", "273", "370", "896" }, column(lv, 4));
                Assert.Equal(new[] { "1", "2", "3", "4" }, column(lv, 3));
                Assert.NotNull(lv.ContextMenu);
            }
        }

        [Fact]
        public void PoorFixShowsStatusAndKeepsPolling()
        {
            using (stationNeigh form = open(""))
            {
                ListView lv = list(form);
                // With GPS_POSITION empty, Gps returns a position with no fix and 0 of 0
                // satellites. The form shows this as three status rows and has no context menu.
                Assert.Equal(new[] { "GPS수신상태가 불량합니다.", "위성수: 0/0", "잠시만 기다려주세요.." }, column(lv, 0));
                Assert.Null(lv.ContextMenu);

                Environment.SetEnvironmentVariable("GPS_POSITION", position);
                pump(() => lv.Items.Count == 4);
                Assert.Equal("수원역", lv.Items[0].Text);
                Assert.NotNull(lv.ContextMenu);
            }
        }

        [Fact]
        public void AddToFavouritesStoresTheStop()
        {
            string db = "Data Source=" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BUS.db");
            // Comparing counts before and after lets the test pass even if earlier runs left the
            // same row in favourites.
            string count = "select count(*) from favourites where name = '매산로입구' and ID = 20002 and LID = 2";
            using (SQLiteConnection conn = new SQLiteConnection(db))
            using (stationNeigh form = open(position))
            {
                conn.Open();
                long before = (long)new SQLiteCommand(count, conn).ExecuteScalar();
                list(form).FocusedItem = list(form).Items[1];
                // Row 1 is 매산로입구, the second nearest stop; context menu item 2 is expected to add
                // it.
                list(form).ContextMenu.MenuItems[2].PerformClick();
                Assert.Equal(before + 1, (long)new SQLiteCommand(count, conn).ExecuteScalar());
            }
        }

        [Fact]
        public void DetailsShowTheStopsArrivalsForEitherRegion()
        {
            using (stationNeigh form = open(position))
            {
                // 고른 줄이 없으면 상세정보는 "선택하세요"를 띄운다
                Assert.Null(list(form).FocusedItem);
                Assert.True(messageShown(list(form).ContextMenu.MenuItems[0]));

                string[] gyeonggi = details(form, 0);
                Assert.Equal("수원역", gyeonggi[0]);
                // Row 0 is a Gyeonggi stop, so this text comes from busServer's result.asp page,
                // built from arrivals.txt.
                Assert.Contains("700-2번     -3분 (2정류장 전)", gyeonggi[1]);
                Assert.Contains("7770번     -15분", gyeonggi[1]);

                // 응답을 닫지 않으면 세 번째 요청이 연결 수 제한에 막힌다
                for (int i = 0; i < 3; i++)
                {
                    string[] seoul = details(form, 2);
                    Assert.Equal("시청앞", seoul[0]);
                    Assert.Contains("143[2정류장 전]\r\n   4분 후 도착", seoul[1]);
                    Assert.Contains("402[6정류장 전]\r\n   11분 후 도착", seoul[1]);
                }
                Assert.Empty(Application.OpenForms.OfType<stationDetail>());
            }
        }

        [Fact]
        public void DetailsWithNoServerShowWebClippersMessage()
        {
            // Nothing is expected to listen on loopback port 9, so the request fails and
            // WebClipper's error text appears instead of arrivals.
            using (stationNeigh form = open(position, "http://127.0.0.1:9"))
            {
                string[] shown = details(form, 0);
                Assert.Equal("수원역", shown[0]);
                Assert.StartsWith("도착정보를 받을수 없습니다.", shown[1]);
            }
        }

        [Fact]
        public void MapCoversTheListAndAClickHidesIt()
        {
            using (stationNeigh form = open(position))
            {
                ListView lv = list(form);
                PictureBox map = form.Controls.OfType<PictureBox>().Single();
                lv.FocusedItem = lv.Items[2];
                // 응답을 닫지 않으면 세 번째 지도가 연결 수 제한에 막힌다
                for (int i = 0; i < 3; i++)
                {
                    Assert.False(messageShown(lv.ContextMenu.MenuItems[1]));
                    Assert.True(map.Visible);
                    // The map is requested at the list's size, and busServer returns an image of
                    // exactly that size.
                    Assert.Equal(lv.Size, map.Image.Size);

                    // OnClick is protected, so reflection raises the PictureBox Click event the
                    // way a tap would.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(map, new object[] { EventArgs.Empty });
                    Assert.False(map.Visible);
                }
            }
        }

        [Fact]
        public void BackClosesTheWindow()
        {
            stationNeigh form = open(position);
            form.Menu.MenuItems[0].PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
