using System;

namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A time window in which a vehicle is limited on its route.
    /// </summary>
    public interface ILimitacaoRota
    {
        int ProvaID { get; set; }
        int EtapaID { get; set; }
        int VeiculoID { get; set; }
        int PilotoID { get; set; }
        int Sequencia { set; }
        DateTime HoraInicio { get; set; }
        DateTime HoraFIm { get; set; }
    }

    /// <summary>
    /// A route limitation for a vehicle and driver: start and end time.
    /// </summary>
    public class LimitacaoRota : ILimitacaoRota
    {
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public int VeiculoID { get; set; }
        public int PilotoID { get; set; }
        public int Sequencia { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraFIm { get; set; }
    }
}
