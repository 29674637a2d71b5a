/*
 * Holds a success flag, an XML text and an error message.
 */
namespace LorroRo.Models
{
    public class CFDiBuilderResponse
    {
        public bool ProcesoExitoso { get; set; }
        public string XmlResponse { get; set; }
        public string ErrorMessage { get; set; }
    }
}
