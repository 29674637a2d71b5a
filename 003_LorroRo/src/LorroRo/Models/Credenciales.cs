namespace LorroRo.Models
{
    /// <summary>
    /// User and password (Base64) of the stamping service, from the general parameters.
    /// </summary>
    public class Credenciales
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
