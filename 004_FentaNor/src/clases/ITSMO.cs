/*
 * Carries an origin and a destination, each as an id string and a description string, with no
 * logic.
 */
using System.Data.SqlClient;

namespace FentaNor.clases
{
    public class ITSMO
    {
        public ITSMO(){ }

        public string idOrigen { get; set; }
        public string descOrigen { get; set; }

        public string idDestino { get; set; }
        public string descDestino { get; set; }
    }

}
