/*
 * An operating mode as an id and a name; the interface exposes both read-only, while the class
 * keeps public setters.
 */
namespace SRODL.ClassDefinition.Provas
{
    /// <summary>
    /// An operating mode.
    /// </summary>
    public interface IModoFuncionamento
    {
        string Modo { get; }
        int PK_ID { get; }
    }

    /// <summary>
    /// An operating mode.
    /// </summary>
    public class ModoFuncionamento : IModoFuncionamento
    {
        public string Modo { get; set; }
        public int PK_ID { get; set; }

        /// <summary>
        /// Arguments come id first, then name, which is the reverse of the property order above.
        /// </summary>
        public ModoFuncionamento(int modoID, string modo)
        {
            PK_ID = modoID;
            Modo = modo;
        }
    }
}
