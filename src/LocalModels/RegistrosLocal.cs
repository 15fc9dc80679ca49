/*
 * Active entry on a device's card; Util.GetValAcumula sums valor and valorAcumula over rows that
 * share idGlobal and dispositivo, and Util.GetTransferir sets inativo after copying each row into
 * history.
 */
using System;

namespace FidelizaAjuWeb.LocalModels
{
    public class RegistrosLocal
    {
        public int id { get; set; }
        public int idGlobal { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string referencia { get; set; }
        public string dispositivo { get; set; }
        public string token { get; set; }
        public string dispId { get; set; }
        public string iduPreVenda { get; set; }
        public string iduVenda { get; set; }
        public decimal valor { get; set; }
        public decimal valorAcumula { get; set; }
        public DateTime dataCad { get; set; }
        public bool inativo { get; set; }
    }
}
