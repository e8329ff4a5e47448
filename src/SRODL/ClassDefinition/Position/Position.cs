/*
 * A position report reduced to time, latitude, longitude and heading. All four are read-only
 * through IPosition.
 */
using System;

namespace SRODL.ClassDefinition.Position
{
    /// <summary>
    /// A temporary position report.
    /// </summary>
    public interface IPosition
    {
        float Latitude { get; }
        float Longitude { get; }
        DateTime Data { get; }
        int Rumo { get; }
    }

    /// <summary>
    /// A temporary position: time, coordinates and heading.
    /// </summary>
    public class Position : IPosition
    {
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public DateTime Data { get; set; }
        public int Rumo { get; set; }

        /// <summary>
        /// Stores only data, latitude, longitude and rumo. Rumo is the sixth argument, after arg4,
        /// so the order of arguments must be kept when calling.
        /// </summary>
        public Position(int id, DateTime data, float latitude, float longitude, int arg4, int rumo, int arg6, int arg7, int arg8, int arg9, int arg10, int arg11, int arg12, bool arg13)
        {
            Data = data;
            Latitude = latitude;
            Longitude = longitude;
            Rumo = rumo;
        }
    }
}
