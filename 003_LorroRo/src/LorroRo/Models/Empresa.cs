namespace LorroRo.Models
{
    /// <summary>
    /// The issuing company (tblEmpresa, company 1).
    /// </summary>
    public class Empresa
    {
        public string Nombre { get; set; }
        public string RFC { get; set; }
    }
}
