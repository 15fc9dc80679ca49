/*
 * Coupon returned by Integra/GetFideliza; in the tests, valor 10 + 20 gives totalSemDesconto 30,
 * valorAcumula 1 + 2 gives desconto 3, and total is 27.
 */
using System;

namespace FidelizaAjuWeb.MyModels
{
    public class CupomIntegra
    {
        public DateTime dataCupom { get; set; }
        public string tituloCupom { get; set; }
        public string referencia { get; set; }
        public string codProd { get; set; }
        public int idCupom { get; set; }
        public decimal total { get; set; }
        public decimal desconto { get; set; }
        public decimal totalSemDesconto { get; set; }
        public decimal descontoPorcento { get; set; }
    }
}
