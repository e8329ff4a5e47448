namespace SRODL.ClassDefinition.RecursosHumanos
{
    /// <summary>
    /// A contact detail of a person.
    /// </summary>
    public interface IContacto
    {
        string Valor { get; set; }
        int Owner { get; set; }
        int TipoID { get; set; }
        int PK_ID { get; set; }
    }

    /// <summary>
    /// A contact detail of a person: its value and type.
    /// </summary>
    public class Contacto : IContacto
    {
        public string Valor { get; set; }
        public int Owner { get; set; }
        public int TipoID { get; set; }
        public int PK_ID { get; set; }

        public Contacto()
        {
        }

        public Contacto(string valor, int tipoContactoID, int pessoaID, int contactoID)
        {
            Valor = valor;
            TipoID = tipoContactoID;
            Owner = pessoaID;
            PK_ID = contactoID;
        }
    }
}
