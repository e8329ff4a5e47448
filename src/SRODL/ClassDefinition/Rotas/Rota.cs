/*
 * Holds one point of the main route of a race stage: position, timestamp, survey speed, heading,
 * sensor value and coverage flag. IRota gives read-only access; Rota's constructor sets all ten
 * fields.
 */
using System;

namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A point of the main route of a race stage.
    /// </summary>
    public interface IRota
    {
        int ProvaID { get; }
        int PosicaoID { get; }
        DateTime Data { get; }
        double Longitude { get; }
        double Latitude { get; }
        int VelocidadeLevantamento { get; }
        int Sensores { get; }
        int Rumo { get; }
        int EtapaID { get; }
        bool Cobertura { get; }
    }

    /// <summary>
    /// A main route point of a race stage.
    /// </summary>
    public class Rota : IRota
    {
        public int ProvaID { get; set; }
        public int PosicaoID { get; set; }
        public DateTime Data { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int VelocidadeLevantamento { get; set; }
        public int Sensores { get; set; }
        /// <summary>
        /// Sensores and Rumo are whole numbers; only the coordinates are fractional.
        /// </summary>
        public int Rumo { get; set; }
        public int EtapaID { get; set; }
        public bool Cobertura { get; set; }

        /// <summary>
        /// Longitude precedes latitude here, and etapaID comes near the end rather than beside
        /// provaID, unlike the constructors of Infraccao and Marco.
        /// </summary>
        public Rota(int provaID, int posicaoID, DateTime data, double longitude, double latitude, int velocidadeLevantamento, int sensores, int rumo, int etapaID, bool cobertura)
        {
            ProvaID = provaID;
            PosicaoID = posicaoID;
            Data = data;
            Longitude = longitude;
            Latitude = latitude;
            VelocidadeLevantamento = velocidadeLevantamento;
            Sensores = sensores;
            Rumo = rumo;
            EtapaID = etapaID;
            Cobertura = cobertura;
        }
    }
}
