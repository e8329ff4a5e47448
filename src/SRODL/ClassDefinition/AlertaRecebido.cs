/*
 * Holds one alert as received from a vehicle during a race stage. It keeps the vehicle, race and
 * stage ids and the time, together with the GPS fix it came with: position, speed, heading,
 * altitude and satellite count. It also carries the alert's description, priority and sound.
 */
using System;

namespace SRODL.ClassDefinition
{
    /// <summary>
    /// An alert received from a vehicle during a race stage.
    /// </summary>
    public interface IAlertaRecebido
    {
    }

    /// <summary>
    /// An alert received from a vehicle, with the position and description it came with.
    /// </summary>
    public class AlertaRecebido : IAlertaRecebido
    {
        public int ID { get; set; }
        public int VeiculoID { get; set; }
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public DateTime Data { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Velocidade { get; set; }
        public int Rumo { get; set; }
        public double Altitude { get; set; }
        public int Satelites { get; set; }
        public string Descricao { get; set; }
        public short Prioridade { get; set; }
        public string Som { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name, without checking any of them.
        /// Null strings are accepted, and every property can still be changed afterwards.
        /// </summary>
        public AlertaRecebido(int id, int veiculoID, int provaID, int etapaID, DateTime data, double latitude, double longitude, int velocidade, int rumo, double altitude, int satelites, string descricao, short prioridade, string som)
        {
            ID = id;
            VeiculoID = veiculoID;
            ProvaID = provaID;
            EtapaID = etapaID;
            Data = data;
            Latitude = latitude;
            Longitude = longitude;
            Velocidade = velocidade;
            Rumo = rumo;
            Altitude = altitude;
            Satelites = satelites;
            Descricao = descricao;
            Prioridade = prioridade;
            Som = som;
        }
    }
}
