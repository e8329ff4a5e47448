namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A group of images used for route markers.
    /// </summary>
    public interface IGrupoImagem
    {
        int GrupoImagemID { get; }
        string Caminho { get; }
        string Descricao { get; }
    }

    /// <summary>
    /// An image group: its path and description.
    /// </summary>
    public class GrupoImagem : IGrupoImagem
    {
        public int GrupoImagemID { get; set; }
        public string Caminho { get; set; }
        public string Descricao { get; set; }

        public GrupoImagem(int grupoImagemID, string caminho, string descricao)
        {
            GrupoImagemID = grupoImagemID;
            Caminho = caminho;
            Descricao = descricao;
        }
    }
}
