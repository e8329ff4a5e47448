namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// The participation of a vehicle, driver and team in a race.
    /// </summary>
    public interface IParticipacaoProva
    {
        int PilotoID { get; set; }
        int EquipaID { get; set; }
        int SafetyBoxID { get; set; }
        int VeiculoID { get; set; }
        int ProvaID { get; set; }
        int EstadoParticiacaoID { get; set; }
    }

    /// <summary>
    /// A race participation: driver, team, vehicle, safety box and state.
    /// </summary>
    public class ParticipacaoProva : IParticipacaoProva
    {
        public int PilotoID { get; set; }
        public int EquipaID { get; set; }
        public int SafetyBoxID { get; set; }
        public int VeiculoID { get; set; }
        public int ProvaID { get; set; }
        public int EstadoParticiacaoID { get; set; }
    }
}
