using System;

namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A stage of a race.
    /// </summary>
    public interface IEtapa
    {
        string Nome { get; }
        int ProvaID { get; }
        DateTime InicioPrevisto { get; }
        int EstadoEtapaID { get; }
        int EtapaID { get; }
    }

    /// <summary>
    /// A race stage, with its planned and actual start and its state.
    /// </summary>
    public class Etapa : IEtapa
    {
        public string Nome { get; set; }
        public int ProvaID { get; set; }
        public DateTime InicioPrevisto { get; set; }
        public int EstadoEtapaID { get; set; }
        public int EtapaID { get; set; }
        public DateTime DataInicio { get; set; }

        public Etapa(int provaID, int etapaID, string nome, DateTime dataPrevista, DateTime dataInicio, int estadoEtapaID)
        {
            ProvaID = provaID;
            EtapaID = etapaID;
            Nome = nome;
            InicioPrevisto = dataPrevista;
            DataInicio = dataInicio;
            EstadoEtapaID = estadoEtapaID;
        }
    }
}
