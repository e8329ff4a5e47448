/*
 * Describes a marker placed on a race stage by longitude and latitude, with a label, an image
 * group reference, a radius and two flags. IMarco is read-only; Marco fills every field through
 * its constructor.
 */
namespace SRODL.ClassDefinition.Rotas
{
    /// <summary>
    /// A marker on the route of a race stage.
    /// </summary>
    public interface IMarco
    {
        string Label { get; }
        int ProvaID { get; }
        int EtapaID { get; }
        double Longitude { get; }
        double Latitude { get; }
        int GrupoImagemID { get; }
        bool ZonaExcepcao { get; }
        bool Checkpoint { get; }
        int Raio { get; }
        int MarcoID { get; }
    }

    /// <summary>
    /// A route marker: position, label, image group, radius and its exclusion zone and checkpoint flags.
    /// </summary>
    public class Marco : IMarco
    {
        public string Label { get; set; }
        public int ProvaID { get; set; }
        public int EtapaID { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public int GrupoImagemID { get; set; }
        public bool ZonaExcepcao { get; set; }
        public bool Checkpoint { get; set; }
        /// <summary>
        /// Raio is a whole number; this type sets no unit or range for it.
        /// </summary>
        public int Raio { get; set; }
        public int MarcoID { get; set; }

        /// <summary>
        /// Arguments put marcoID second and longitude before latitude; zonaExcepcao comes before
        /// raio, and the last argument, chk, becomes Checkpoint.
        /// </summary>
        public Marco(int provaID, int marcoID, int etapaID, double longitude, double latitude, string label, int grupoImagemID, bool zonaExcepcao, int raio, bool chk)
        {
            ProvaID = provaID;
            MarcoID = marcoID;
            EtapaID = etapaID;
            Longitude = longitude;
            Latitude = latitude;
            Label = label;
            GrupoImagemID = grupoImagemID;
            ZonaExcepcao = zonaExcepcao;
            Raio = raio;
            Checkpoint = chk;
        }
    }
}
