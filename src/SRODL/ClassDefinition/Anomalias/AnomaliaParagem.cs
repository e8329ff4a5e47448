using System;

namespace SRODL.ClassDefinition.Anomalias
{
    /// <summary>
    /// A stop anomaly recorded for a vehicle in a race stage.
    /// </summary>
    public interface IAnomaliaParagem
    {
        int ProvaID { get; set; }
        int EtapaID { get; set; }
        int VeiculoID { get; set; }
        DateTime DataParagem { get; set; }
        float Latitude { get; set; }
        float Longitude { get; set; }
        string Observacoes { get; set; }
        DateTime DataImpressao { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A stop anomaly of a vehicle: where and when it stopped, with notes.
    /// </summary>
    public class AnomaliaParagem : IAnomaliaParagem
    {
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public int VeiculoID { get; set; }
        public DateTime DataParagem { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public string Observacoes { get; set; }
        public DateTime DataImpressao { get; set; }
        public int PK_ID { get; set; }
    }
}
