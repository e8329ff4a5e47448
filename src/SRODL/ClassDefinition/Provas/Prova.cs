/*
 * Holds one race record: IProva exposes its fields read-only, while Prova adds public setters and
 * a constructor that fills every field from its arguments.
 */
namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// A race.
    /// </summary>
    public interface IProva
    {
        string Nome { get; }
        string Localizacao { get; }
        int OrganizadorID { get; }
        int GrupoOperadorID { get; }
        int EstadoProvaID { get; }
        int GMT { get; }
        double Caucao { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// A race, with its location, organiser, operator group, state, time zone and deposit.
    /// </summary>
    public class Prova : IProva
    {
        public string Nome { get; set; }
        public string Localizacao { get; set; }
        public int OrganizadorID { get; set; }
        public int GrupoOperadorID { get; set; }
        public int EstadoProvaID { get; set; }
        public int GMT { get; set; }
        /// <summary>
        /// Caucao is a double, so amounts carry binary floating-point rounding.
        /// </summary>
        public double Caucao { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// Arguments come in a different order from the properties: the identifier comes first and
        /// gmt sits between localizacao and organizadorID, so positional calls must follow this
        /// signature.
        /// </summary>
        public Prova(int provaID, string nome, string localizacao, int gmt, int organizadorID, int grupoOperadorID, int estadoProvaID, double caucao)
        {
            PK_ID = provaID;
            Nome = nome;
            Localizacao = localizacao;
            GMT = gmt;
            OrganizadorID = organizadorID;
            GrupoOperadorID = grupoOperadorID;
            EstadoProvaID = estadoProvaID;
            Caucao = caucao;
        }
    }
}
