/*
 * Product row; Util.ValidarProduto rejects it when codigo or descricao is blank.
 */
namespace FidelizaAjuWeb.LocalModels
{
    public class ProdutoLocal
    {
        public int id { get; set; }
        public int idGlobal { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal valor { get; set; }
        public decimal valorAcumula { get; set; }
    }
}
