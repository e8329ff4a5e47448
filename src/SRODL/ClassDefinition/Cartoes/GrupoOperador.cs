namespace SRODL.ClassDefinition.Cartoes
{
    /// <summary>
    /// A group of mobile operators.
    /// </summary>
    public interface IGrupoOperador
    {
        string Description { get; set; }
        string Smsc { get; set; }
        int IndicativoID { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A mobile operator group, with its SMS centre and country code.
    /// </summary>
    public class GrupoOperador : IGrupoOperador
    {
        public string Description { get; set; }
        public string Smsc { get; set; }
        public int IndicativoID { get; set; }
        public int PK_ID { get; set; }

        public GrupoOperador(int grupoID, string designacao, string smsc, int indicativoID)
        {
            PK_ID = grupoID;
            Description = designacao;
            Smsc = smsc;
            IndicativoID = indicativoID;
        }

        public GrupoOperador()
        {
        }
    }
}
