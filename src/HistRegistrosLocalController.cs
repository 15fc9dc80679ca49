/*
 * Serves the HistRegistrosLocal history records over HTTP, filtered by idGlobal and paged with
 * skip and take. It lists records by text search or by dispId, and looks up one active record by
 * an exact key. It also groups records per dispId into CartoesDado progress summaries. Cad saves a
 * new record and, in the same save, copies its token onto every earlier record of the same
 * dispositivo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FidelizaAjuWeb.LocalModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using FidelizaAjuWeb.Helpers;
using FidelizaAjuWeb.MyModels;


namespace FidelizaAjuWeb.Controllers
{
    [Route("api/[controller]")]
    public class HistRegistrosLocalController : Controller
    {
        /// <summary>
        /// Database context passed in through the constructor; every action reads and writes
        /// through it.
        /// </summary>
        private DadosContext db;

        public HistRegistrosLocalController(DadosContext _db)
        {
            db = _db;
        }

         /// <summary>
         /// Paged search over one idGlobal. Records with inativo set are still included here,
         /// unlike the other queries in this controller.
         /// </summary>
         [HttpGet("GetHistRegistrosLocal")]
         public List<HistRegistrosLocal> GetHistRegistrosLocal(int idGlobal, string valor, int skip = 0, int take = 50)
         {            
             var s = from it in db.HistRegistrosLocal where it.idGlobal ==idGlobal select it;

            // A null or empty valor skips the text filter, so every record of that idGlobal is
            // listed.
            if(!string.IsNullOrEmpty(valor))
            {
                s = from it in s where(it.codigo.Contains(valor) || it.descricao.Contains(valor)) select it;
            }

                 // Sorting by descricao happens before Skip and Take, so pages follow a stable
                 // order. For example, skip 50 with take 50 returns rows 51 to 100.
                 return s.OrderBy(it => it.descricao).Skip(skip).Take(take).ToList();
         }

         [HttpGet("GetRegistroLocal")]
         public HistRegistrosLocal GetRegistroLocal(string referencia, string dispositivo, string codigo)
         {            
             // Matches referencia, dispositivo and codigo exactly and ignores inactive rows. It
             // returns null when nothing matches.
             return (from it in db.HistRegistrosLocal where it.referencia == referencia && it.dispositivo == dispositivo && it.codigo == codigo && it.inativo == false select it).FirstOrDefault();
         }

        [HttpPost("Cad")]
        public ActionResult Cad([FromBody]HistRegistrosLocal entidade)
        {
            // A missing body is reported as an ErroValidacaoDado with HTTP 200, so callers must
            // inspect the body to tell errors from success.
            if (entidade == null)
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Entidade não informada.";
                return Ok(erro);
            }
                                   
            // Existing rows of the same dispositivo get the incoming token. The new row is added
            // afterwards, and the single SaveChanges call stores both changes together.
            var re = from it in db.HistRegistrosLocal where it.dispositivo == entidade.dispositivo select it;
            if(re.Any())
            {
                foreach(var item in re)
                {
                    item.token = entidade.token;
                }
            }

            db.HistRegistrosLocal.Add(entidade);
            db.SaveChanges();

            return Ok(entidade);
        }


        /// <summary>
        /// Builds one card summary per distinct dispId, optionally narrowed to dispIds that contain
        /// valor. Paging applies to the distinct dispIds, not to the records.
        /// </summary>
        [HttpGet("GetCartoesDado")]
         public List<CartoesDado> GetCartoesDado(int idGlobal, string valor, int posCar, int skip, int take)
         {            
             var l = new List<CartoesDado>();

             IQueryable<string> s = null;
             if(!string.IsNullOrEmpty(valor))
             {
                 s = (from it in db.HistRegistrosLocal where it.idGlobal == idGlobal && it.dispId.Contains(valor) select it.dispId).Distinct();
             }
             else
             {
                 s = (from it in db.HistRegistrosLocal where it.idGlobal == idGlobal select it.dispId).Distinct();
             }
             
             foreach(var item in s.Skip(skip).Take(take).ToList())
             {
                 var c = new CartoesDado(){dispId = item, tot = posCar};
                
                 // quant counts active records for this dispId and idGlobal. acumulado sums their
                 // valorAcumula.
                 c.quant = (from it in db.HistRegistrosLocal  where it.dispId == item && it.idGlobal == idGlobal && it.inativo == false select it).Count();

                 c.acumulado = (from it in db.HistRegistrosLocal where it.dispId == item && it.inativo == false && it.idGlobal == idGlobal select it).Sum(it => it.valorAcumula);

                 // falta is the number of registrations still missing. For example, posCar 10 and
                 // quant 3 give 7. It goes negative if quant exceeds posCar.
                 c.falta = c.tot - c.quant;

                 l.Add(c);
             }

            return l;
         }

         [HttpGet("GetHistRegLocal")]
         public List<HistRegistrosLocal> GetHistRegLocal(int idGlobal, string dispositivo, int skip = 0, int take = 50)
         {
             // The dispositivo argument is matched against dispId. Active records only, newest
             // dataCad first, then paged.
             return (from it in db.HistRegistrosLocal where it.idGlobal ==idGlobal && it.dispId == dispositivo && it.inativo == false orderby it.dataCad descending select it).Skip(skip).Take(take).ToList();
         }
    }
}
