namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A kind of infraction.
    /// </summary>
    public interface ITipoInfraccao
    {
    }

    /// <summary>
    /// A kind of infraction.
    /// </summary>
    public class TipoInfraccao : ITipoInfraccao
    {
        public int TipoInfraccaoID { get; set; }
        public string Tipo { get; set; }

        public TipoInfraccao(int tipoInfraccaoID, string tipo)
        {
            TipoInfraccaoID = tipoInfraccaoID;
            Tipo = tipo;
        }
    }
}
