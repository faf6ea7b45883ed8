/*
 * Fetches bus arrival information from two web pages and turns their HTML into plain text lines,
 * and fetches a static road map image centred on a bus stop. The arrival methods download a page,
 * then run a fixed series of regex replacements whose order matters: row tags become a placeholder
 * word before all tags are stripped, and only afterwards does the placeholder become a line break.
 * On any exception they return a fixed Korean message instead of throwing. The map path looks up a
 * stop's coordinates in a local SQLite file beside the assembly and hands them to the URL-based
 * overload.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Reflection;
using System.Data.SQLite;
using System.Windows.Forms;

namespace GBus
{
    /// <summary>
    /// Holds no state; Dispose only suppresses finalization, and the finalizer body is empty.
    /// </summary>
    class WebClipper : IDisposable
    {
        #region 자원해제
        ~WebClipper()
        {
            // C#에서 직접 실행하지 못함
            // Finalize 가 호출
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            //  자원 해제
            GC.SuppressFinalize(this);
        }
        #endregion 

        #region 검색으로 도착정보 받기
        public String getArrInfoSeo(String id)
        {
            try
            {
                // The id is appended unencoded as the search name in the query string.
                String url = "http://mobile.bus.go.kr/npda/index.jsp?setnemu=A2&setnobj=2&setname=" + id;

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
                httpWebRequest.Accept = "*/*";
                httpWebRequest.KeepAlive = true;
                httpWebRequest.Headers.Add("Accept-Language", "ko");
                WebResponse httpWebResponse = httpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.Default);
                String resStr = sr.ReadToEnd();
                sr.Close();
                httpWebResponse.Close();

                // 줄 바꿈을 제거
                resStr = Regex.Replace(resStr, @"\n|\t|\r", "");
                // 중앙 시작 태그를 기준으로 자른다
                resStr = resStr.Substring(resStr.IndexOf("<!-- 중앙 시작 -->") + 14);
                // tr 기준으로 엔터
                resStr = Regex.Replace(resStr, @"<tr[^>]*>", "줄바꿈");
                // html 제거
                resStr = Regex.Replace(resStr, @"<[^>]+>|&nbsp;", "");
                // 줄바꿈
                resStr = Regex.Replace(resStr, @"줄바꿈", "\r\n");
                // 공백문제
                resStr = Regex.Replace(resStr, @"[ ]+", " ");
                // 라인피드 2개 이상
                resStr = Regex.Replace(resStr, @"[\r\n]+", "\r\n");
                //처음 라인피드 및 번호로 넘어옴 제거
                resStr = Regex.Replace(resStr, @"^\r\n|고유번호 : ", "");

                // Joins a line that starts with '[' onto the end of the previous line.
                resStr = Regex.Replace(resStr, @"\r\n\[", "[");

                // A digit right after ']' starts a new line indented by three spaces, so ']3'
                // becomes ']' followed by a line '   3'.
                resStr = Regex.Replace(resStr, @"\](?<m>[0-9])", "]\r\n   ${m}");

                // Each ordinal such as '2번째' moves onto its own line indented by three spaces.
                resStr = Regex.Replace(resStr, @"(?<m>[0-9]+번째)", "\r\n   ${m}");


                return resStr;
            }
            catch
            {
                return "도착정보를 받을수 없습니다. \n인터넷 연결상태를 확인해 주세요.";
            }
        }
        #endregion
        
        #region 일반 도착정보 받기
        public String getArrInfo(String id)
        {
            try
            {
                String url = "http://211.202.0.233/ggd/pda/stopno/result.asp?Idx=WIC&SID=" + id;
                WebRequest httpWebRequest = WebRequest.Create(url);
                WebResponse httpWebResponse = httpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream(), System.Text.Encoding.Default);
                String resStr = sr.ReadToEnd();

                //<tr> <td> = 줄 바꿈 작업 일뵘
                resStr = Regex.Replace(resStr, @"<tr[^>]*>", "줄바꿈");

                //tag 제거
                resStr = Regex.Replace(resStr, @"<[^>]+>|\n|\t|\r", "");

                //스크립트 제거
                resStr = Regex.Replace(resStr, @".+/", "");

                resStr = Regex.Replace(resStr, @"줄바꿈", "\r\n");
                // Replaces each pair of line breaks with one, so four consecutive breaks become
                // two.
                resStr = Regex.Replace(resStr, @"\r\n\r\n", "\r\n");


                resStr = Regex.Replace(resStr, @"\(번호를 선택하시면 노선정보가 확인됩니다.\)\r\n|▶정보갱신|\r\n현재시각:", "");

                // Puts five spaces before each minute value, so '-5분' becomes '     -5분'.
                resStr = Regex.Replace(resStr, @"(?<m>-[0-9]+분)", "     ${m}");

                // Without multiline mode '^' matches only the start of the string, so this removes
                // just one leading line break.
                resStr = Regex.Replace(resStr, @"^\r\n", "");

                httpWebResponse.Close();
                sr.Close();


                return resStr;
            }
            catch
            {
                return "도착정보를 받을수 없습니다. \n인터넷 연결상태를 확인해 주세요.";
            }
        }
        #endregion

        #region 구글 STATIC MAP
        public Bitmap getMap(String lid, int Width, int Height)
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            path = path + "\\BUS.db";

            // Single quotes in lid are doubled so the value stays inside the SQL string literal; a
            // null lid becomes an empty string.
            string sql = "select LATITUDE, LONGITUDE from BUSSTOP where LID='" + (lid ?? "").Replace("'", "''") + "';";
            SQLiteDataReader myDataReader;
            using (sqlite s = new sqlite())
            {
                myDataReader = s.sqlcmd(path, sql);

                // Only the first matching row is used.
                myDataReader.Read();
 
                // Column 1 (LONGITUDE) is passed as lon and column 0 (LATITUDE) as lat, matching
                // the overload's parameter order.
                Bitmap b = this.getMap(myDataReader.GetFloat(1).ToString(), myDataReader.GetFloat(0).ToString(), Width, Height);
                myDataReader.Dispose();
                return b;
            }
        }

        /// <summary>
        /// Builds a request centred on lat,lon with one blue marker labelled E at the same point,
        /// zoom 16 and a Width x Height image; returns null on any exception or when no response
        /// stream is available.
        /// </summary>
        public Bitmap getMap(String lon, String lat, int Width, int Height)
        {
            //http://code.google.com/intl/ko/apis/maps/documentation/staticmaps/#Markers
            String url = "http://maps.google.com/maps/api/staticmap?center="
                + lat 
                + ","
                + lon 
                + "&markers=color:blue|label:E|" 
                + lat 
                + "," 
                + lon
                + "&zoom=16&size=" 
                + Width 
                + "x" 
                + Height 
                + "&maptype=roadmap&key=YOUR_GOOGLE_MAPS_API_KEY&sensor=false";

            try
            {
                HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(url);
                // The timeout is in milliseconds, so the request waits up to 30 seconds.
                hwr.Timeout = 30000;
                hwr.UserAgent = "Mozilla/5.0 (iPod; U; CPU iPhone OS 2_0 likeMac OS X; ja-jp) AppleWebKit/525.18.1 (KHTML, like Gecko) Version/3.1.1Mobile/5A347 Safari/525.20";
                hwr.Referer = "http://blog.example/sampleuser/80095649743";
                hwr.Accept = "*/*";
                hwr.KeepAlive = false;
                hwr.Pipelined = false;

                System.IO.Stream s = null;
                HttpWebResponse hws = (HttpWebResponse)hwr.GetResponse();
                s = hws.GetResponseStream();

                if (s != null)
                {
                    // 응답을 닫은 뒤에도 쓸 수 있게 그림을 복사해서 돌려준다
                    using (hws)
                    using (Bitmap b = new Bitmap(s))
                    {
                        return new Bitmap(b);
                    }
                }
                else
                {
                    return null;
                }
                    
            }
            catch
            {
                return null;
            }
        }
        #endregion

    }
}
