// 휴대폰의 GPS 장치 대신 쓰는 stand-in: 위치는 환경변수 GPS_POSITION ("위도,경도")에서 읽는다.
using System;
using System.Globalization;

namespace Microsoft.WindowsMobile.Samples.Location
{
    public enum FixType
    {
        Poor,
        XyD
    }

    public class GpsPosition
    {
        public FixType fixType = FixType.Poor;
        public double Latitude;
        public double Longitude;
        public int SatellitesInViewCount;
        public int SatelliteCount;
    }

    public class Gps
    {
        /// <summary>
        /// The body is empty here. In the Windows Mobile sample, Open starts the GPS intermediate
        /// driver device that GetPosition reads.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        // GPS_POSITION이 없거나 비어 있으면 수신 불량(위성 0/0)
        public GpsPosition GetPosition()
        {
            GpsPosition position = new GpsPosition();
            string value = Environment.GetEnvironmentVariable("GPS_POSITION");
            if (String.IsNullOrEmpty(value))
                return position;

            string[] latlon = value.Split(',');
            position.Latitude = Double.Parse(latlon[0], CultureInfo.InvariantCulture);
            position.Longitude = Double.Parse(latlon[1], CultureInfo.InvariantCulture);
            position.fixType = FixType.XyD;
            return position;
        }
    }
}
