/*
 * Holds one raw recorded route point of a race, with no stage ID, unlike Rota. The constructor
 * sets nine fields; SafetyID is not among its parameters and stays 0 until set, which the
 * interface allows through its setter.
 */
using System;

namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A raw route point as recorded.
    /// </summary>
    public interface IRotaRaw
    {
        int ProvaID { get; }
        DateTime Data { get; }
        double Longitude { get; }
        double Latitude { get; }
        int VelocidadeLevantamento { get; }
        int Sensores { get; }
        int Rumo { get; }
        bool Cobertura { get; }
        /// <summary>
        /// SafetyID is the only member of this interface with a setter.
        /// </summary>
        int SafetyID { get; set; }
        int PosicaoID { get; }
    }

    /// <summary>
    /// A raw route point of a race, with the safety box that recorded it.
    /// </summary>
    public class RotaRaw : IRotaRaw
    {
        public int ProvaID { get; set; }
        public DateTime Data { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int VelocidadeLevantamento { get; set; }
        public int Sensores { get; set; }
        public int Rumo { get; set; }
        public bool Cobertura { get; set; }
        public int SafetyID { get; set; }
        public int PosicaoID { get; set; }

        /// <summary>
        /// Argument order matches Rota's constructor without etapaID, so longitude comes before
        /// latitude and cobertura is last.
        /// </summary>
        public RotaRaw(int provaID, int posicaoID, DateTime data, double longitude, double latitude, int velocidadeLevantamento, int sensores, int rumo, bool cobertura)
        {
            ProvaID = provaID;
            PosicaoID = posicaoID;
            Data = data;
            Longitude = longitude;
            Latitude = latitude;
            VelocidadeLevantamento = velocidadeLevantamento;
            Sensores = sensores;
            Rumo = rumo;
            Cobertura = cobertura;
        }
    }
}
