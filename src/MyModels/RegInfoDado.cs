/*
 * Card totals; Util.GetValAcumula fills only tot, acumulado and valorTot, leaving the dates and
 * the reg fields null and vencido false.
 */
using System;
using FidelizaAjuWeb.LocalModels;

namespace FidelizaAjuWeb.MyModels
{
    public class RegInfoDado
    {
        public int tot { get; set; }
        public decimal acumulado { get; set; }
        public decimal valorTot { get; set; }
        public DateTime? dataMin { get; set; }
        public DateTime? dataMax { get; set; }
        public bool vencido { get; set; }
        public RegistrosLocal reg { get; set; }
        public RegistrosLocal regUm { get; set; }
    }
}
