using SRODL.ClassDefinition.Protocolos;
using TELNELIO;

namespace SRODL.Interfaces.Protocolos
{
    /// <summary>
    /// Data access for communication protocols.
    /// </summary>
    public interface IDALProtocolo : IDALStructure
    {
        IProtocolo GetProtocoloByID(int protocoloID);
    }
}
