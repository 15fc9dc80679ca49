/*
 * Per-card summary; the tests expect quant to count entries, falta to be posCar minus quant, and
 * acumulado to sum valorAcumula.
 */
namespace FidelizaAjuWeb.MyModels
{
    public class CartoesDado
    {
        public string dispId { get; set; }
        public string dispositivo { get; set; }
        public string token { get; set; }
        public int tot { get; set; }
        public int quant { get; set; }
        public int falta { get; set; }
        public decimal acumulado { get; set; }
    }
}
