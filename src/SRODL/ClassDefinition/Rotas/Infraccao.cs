/*
 * Records one infraction of a vehicle in a stage of a race, tying it to a zone and a route point
 * by ID. The interface is read-only; the class sets every field once through its constructor and
 * keeps public setters.
 */
namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// An infraction committed by a vehicle.
    /// </summary>
    public interface IInfraccao
    {
        int ProvaID { get; }
        int EtapaID { get; }
        int VeiculoID { get; }
        int TipoInfraccao { get; }
        int ZonaID { get; }
        int Velocidade { get; }
        int RotaID { get; }
        double Distancia { get; }
        int Penalizacao { get; }
        int InfraccaoID { get; }
    }

    /// <summary>
    /// An infraction of a vehicle: its kind, zone, speed, distance and penalty.
    /// </summary>
    public class Infraccao : IInfraccao
    {
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public int VeiculoID { get; set; }
        /// <summary>
        /// TipoInfraccao holds an ID as an int; inside this class the simple name refers to this
        /// property, not to the TipoInfraccao class in the same namespace.
        /// </summary>
        public int TipoInfraccao { get; set; }
        public int ZonaID { get; set; }
        public int Velocidade { get; set; }
        public int RotaID { get; set; }
        public double Distancia { get; set; }
        public int Penalizacao { get; set; }
        public int InfraccaoID { get; set; }

        /// <summary>
        /// The constructor takes infraccaoID third, after provaID and etapaID, while the property
        /// list puts it last; positional callers must follow this order.
        /// </summary>
        public Infraccao(int provaID, int etapaID, int infraccaoID, int veiculoID, int tipoInfraccao, int zonaID, int velocidade, int rotaID, double distancia, int penalizacao)
        {
            ProvaID = provaID;
            EtapaID = etapaID;
            InfraccaoID = infraccaoID;
            VeiculoID = veiculoID;
            TipoInfraccao = tipoInfraccao;
            ZonaID = zonaID;
            Velocidade = velocidade;
            RotaID = rotaID;
            Distancia = distancia;
            Penalizacao = penalizacao;
        }
    }
}
