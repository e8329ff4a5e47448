/*
 * Carries one GPS position reported by a vehicle's safety box during a race stage, with speed,
 * heading, altitude, satellite count and input and output values. Unlike the other route types, it
 * has a parameterless constructor, and its interface lets callers set PK_ID, Sensores, Cobertura
 * and LogComunicacaoID, so these can be filled after construction.
 */
using System;

namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A GPS position reported by a vehicle.
    /// </summary>
    public interface IRotaGPS
    {
        int PK_ID { get; set; }
        int ProvaID { get; }
        int VeiculoID { get; }
        int SafetyBoxID { get; }
        int EtapaID { get; }
        DateTime Data { get; }
        double Latitude { get; }
        double Longitude { get; }
        int Velocidade { get; }
        int Rumo { get; }
        double Altitude { get; }
        int Satelites { get; }
        int Inputs { get; }
        int Outputs { get; }
        int CustomInput_1 { get; }
        int CustomInput_2 { get; }
        int Sensores { get; set; }
        bool Cobertura { get; set; }
        int LogComunicacaoID { get; set; }
    }

    /// <summary>
    /// A GPS position of a vehicle in a race stage, with speed, heading and inputs.
    /// </summary>
    public class RotaGPS : IRotaGPS
    {
        public int PK_ID { get; set; }
        public int ProvaID { get; set; }
        public int VeiculoID { get; set; }
        public int SafetyBoxID { get; set; }
        public int EtapaID { get; set; }
        public DateTime Data { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Velocidade { get; set; }
        public int Rumo { get; set; }
        public double Altitude { get; set; }
        public int Satelites { get; set; }
        public int Inputs { get; set; }
        public int Outputs { get; set; }
        /// <summary>
        /// CustomInput_1 and CustomInput_2 are kept as raw ints; this type does not interpret them.
        /// </summary>
        public int CustomInput_1 { get; set; }
        public int CustomInput_2 { get; set; }
        public int Sensores { get; set; }
        public bool Cobertura { get; set; }
        public int LogComunicacaoID { get; set; }

        /// <summary>
        /// Leaves every field at its default, for callers that assign properties one by one.
        /// </summary>
        public RotaGPS()
        {
        }

        /// <summary>
        /// Sets sixteen fields but leaves Sensores, Cobertura and LogComunicacaoID at 0, false and
        /// 0; callers assign them afterwards if needed.
        /// </summary>
        public RotaGPS(int id, int veiculoID, int safetyBoxID, int provaID, int etapaID, DateTime data, double latitude, double longitude, int velocidade, int rumo, double altitude, int satelites, int inputs, int outputs, int customInput_1, int customInput_2)
        {
            PK_ID = id;
            VeiculoID = veiculoID;
            SafetyBoxID = safetyBoxID;
            ProvaID = provaID;
            EtapaID = etapaID;
            Data = data;
            // Latitude is taken before longitude here, the reverse of the Rota and RotaRaw
            // constructors.
            Latitude = latitude;
            Longitude = longitude;
            Velocidade = velocidade;
            Rumo = rumo;
            Altitude = altitude;
            Satelites = satelites;
            Inputs = inputs;
            Outputs = outputs;
            CustomInput_1 = customInput_1;
            CustomInput_2 = customInput_2;
        }
    }
}
