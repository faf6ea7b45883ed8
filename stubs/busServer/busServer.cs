// 도착정보 서버(경기, 서울)와 정적 지도 서버 대신 쓰는 stand-in.
// 127.0.0.1의 포트(인수, 없으면 8080)에서 HTTP 프록시로 요청을 받는다: http_proxy=http://127.0.0.1:<포트>
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace GBus
{
    public class busServer
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? Int32.Parse(args[0]) : 8080);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    // 프록시는 "GET http://host/path?query HTTP/1.1" 형태의 요청줄을 받는다
                    Uri url = new Uri(reader.ReadLine().Split(' ')[1]);
                    while (!String.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    answer(stream, url);
                }
            }
        }

        private static void answer(Stream stream, Uri url)
        {
            string status = "200 OK", type = "text/html; charset=utf-8";
            byte[] body;
            if (url.AbsolutePath == "/ggd/pda/stopno/result.asp")
            {
                body = Encoding.UTF8.GetBytes(page(param(url, "SID"), false));
            }
            else if (url.AbsolutePath == "/npda/index.jsp")
            {
                body = Encoding.UTF8.GetBytes(page(param(url, "setname"), true));
            }
            else if (url.AbsolutePath == "/maps/api/staticmap")
            {
                // 지도 대신 요청한 크기의 빈 그림에 가운데 표시만 찍는다
                string[] size = param(url, "size").Split('x');
                // Only the size parameter is read here. The Static Maps API draws a real map
                // around the center, zoom and markers parameters, and this stub ignores them.
                Bitmap map = new Bitmap(Int32.Parse(size[0]), Int32.Parse(size[1]));
                Graphics g = Graphics.FromImage(map);
                g.Clear(Color.Beige);
                g.FillEllipse(Brushes.Blue, map.Width / 2 - 6, map.Height / 2 - 6, 12, 12);
                MemoryStream png = new MemoryStream();
                map.Save(png, ImageFormat.Png);
                body = png.ToArray();
                type = "image/png";
            }
            else
            {
                status = "404 Not Found";
                body = new byte[0];
            }

            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string param(Uri url, string name)
        {
            return Regex.Match(url.Query, "[?&]" + name + "=([^&]*)").Groups[1].Value;
        }

        /// <summary>
        /// The stop's arrivals from arrivals.txt as table rows, in the shape WebClipper's parser
        /// for that page reads: minutes as "-N분" for Gyeonggi, after "]" for Seoul.
        /// </summary>
        private static string page(string id, bool seoul)
        {
            StringBuilder html = new StringBuilder("<html><body>");
            if (seoul)
                html.Append("<!-- 중앙 시작 -->");
            html.Append("<table><tr><td>" + (seoul ? "고유번호 : " : "정류소번호 ") + id + "</td></tr>");
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "arrivals.txt")))
            {
                string[] f = line.Split(' ');
                if (f[0] != id)
                    continue;
                if (seoul)
                    html.Append("<tr><td>" + f[1] + "</td></tr><tr><td>[" + f[3] + "정류장 전]</td><td>" + f[2] + "분 후 도착</td></tr>");
                else
                    html.Append("<tr><td>" + f[1] + "번</td><td>-" + f[2] + "분</td><td> (" + f[3] + "정류장 전)</td></tr>");
            }
            return html.Append("</table></body></html>").ToString();
        }
    }
}
