namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A speed-controlled zone of a race stage.
    /// </summary>
    public interface IZonaRadar
    {
        int ProvaID { get; }
        int EtapaID { get; }
        string ZonaNome { get; }
        int PosicaoInicio { get; }
        int PosicaoFim { get; }
        int VelocidadeZona { get; }
        int ZonaID { get; }
    }

    /// <summary>
    /// A radar zone: the route positions it spans and its speed limit.
    /// </summary>
    public class ZonaRadar : IZonaRadar
    {
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public string ZonaNome { get; set; }
        public int PosicaoInicio { get; set; }
        public int PosicaoFim { get; set; }
        public int VelocidadeZona { get; set; }
        public int ZonaID { get; set; }

        public ZonaRadar(int zonaID, int provaID, int etapaID, string zonaNome, int posicaoInicio, int posicaoFim, int velocidadeZona)
        {
            ZonaID = zonaID;
            ProvaID = provaID;
            EtapaID = etapaID;
            ZonaNome = zonaNome;
            PosicaoInicio = posicaoInicio;
            PosicaoFim = posicaoFim;
            VelocidadeZona = velocidadeZona;
        }
    }
}
