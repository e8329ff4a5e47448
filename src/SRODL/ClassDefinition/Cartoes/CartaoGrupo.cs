namespace SRODL.ClassDefinition.Cartoes
{
    /// <summary>
    /// The SIM card a device uses for an operator group.
    /// </summary>
    public interface ICartaoGrupo
    {
        int CartaoID { get; set; }
        int DispositivoID { get; set; }
        int GrupoID { get; set; }
        int ListaID { get; set; }
        int ProtocoloID { get; set; }
    }

    /// <summary>
    /// The link between a device, an operator group and a SIM card.
    /// </summary>
    public class CartaoGrupo : ICartaoGrupo
    {
        public int CartaoID { get; set; }
        public int DispositivoID { get; set; }
        public int GrupoID { get; set; }
        public int ListaID { get; set; }
        public int ProtocoloID { get; set; }

        public CartaoGrupo(int dispositivoID, int grupoID, int cartaoID, int listaID, int protocoloID)
        {
            DispositivoID = dispositivoID;
            GrupoID = grupoID;
            CartaoID = cartaoID;
            ListaID = listaID;
            ProtocoloID = protocoloID;
        }

        public CartaoGrupo()
        {
        }
    }
}
