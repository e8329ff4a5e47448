using System;

namespace SRODL.ClassDefinition.Engine.Anomalias
{
    /// <summary>
    /// A vehicle found standing still (zero speed).
    /// </summary>
    public interface IAnomaliaVelocidadeZero
    {
        int VeiculoID { get; set; }
        DateTime UltimaPosicao { set; }
        int ParagensConsecutivas { set; }
    }

    /// <summary>
    /// A zero-speed anomaly of a vehicle: its last position time and consecutive stops.
    /// </summary>
    public class AnomaliaVelocidadeZero : IAnomaliaVelocidadeZero
    {
        public int VeiculoID { get; set; }
        public DateTime UltimaPosicao { get; set; }
        public int ParagensConsecutivas { get; set; }
    }
}
