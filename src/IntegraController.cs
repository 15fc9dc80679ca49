/*
 * Exposes an integration API guarded by a fixed token, which every action compares before doing
 * any work. GetFideliza groups pending records (baixado false) by dispId into CupomIntegra
 * coupons. The ConcluirFideliza actions use a coupon's idCupom, which is a record id, to mark
 * every record of that dispId as baixado. Once marked, those records no longer appear in
 * GetFideliza.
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
    //api/Integra/GetFideliza
    [Route("api/[controller]")]
    public class IntegraController : Controller
    {
        private DadosContext db;

        public IntegraController(DadosContext _db)
        {
            db = _db;
        }

        /// <summary>
        /// Without a data argument, data is DateTime.MinValue and the date filter is skipped.
        /// Otherwise the range runs from DataUtil.GetDataInicio to DataUtil.GetDataFim of that
        /// date.
        /// </summary>
        [HttpGet("GetFideliza")]
        public ActionResult GetFideliza(int idGlobal, string token, DateTime data, int skip = 0, int take = 10)
        {
            if(string.IsNullOrEmpty(token) || token != "<INTEGRA_TOKEN>")
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Token inválido.";
                return Ok(erro);
            }

            IQueryable<HistRegistrosLocal> r = db.HistRegistrosLocal;
            
             if(data != DateTime.MinValue)
             {
                var dtI = DataUtil.GetDataInicio(data);
                var dtF = DataUtil.GetDataFim(data);
                
                
                r = from it in r where it.idGlobal == idGlobal 
                               && it.dataCad >= dtI && it.dataCad <= dtF && it.baixado == false
                               select it;
             }
             else
             {
                r = from it in r where it.idGlobal == idGlobal && it.baixado == false select it;
             }

            var l = new List<CupomIntegra>();
            // Distinct dispIds of the filtered records are paged. Each one becomes one coupon.
            foreach(var item in (from it in r select it.dispId).Distinct().Skip(skip).Take(take).ToList())
            {
                var idCupom = 0;

                HistRegistrosLocal hist = null;
                // Because the query is ordered by dataCad descending, the first row read is the
                // latest active record. Its id becomes idCupom, which stays 0 if the dispId has no
                // active record.
                foreach(var x in (from it in db.HistRegistrosLocal where it.dispId == item && it.inativo == false orderby it.dataCad descending select it))
                {
                    hist = x;
                    break;
                }

                if(hist != null) { idCupom = hist.id;}

                // These sums cover every active record of the dispId, without the idGlobal, date
                // or baixado filters used to pick the dispIds.
                var valTot = (from it in db.HistRegistrosLocal where it.dispId == item && it.inativo == false  select it).Sum(it => it.valor);
                   
                 var valorAcumula = (from it in db.HistRegistrosLocal where it.dispId == item && it.inativo == false select it).Sum(it => it.valorAcumula);

                // total is the gross value minus the accumulated discount. For example, valTot 100
                // and valorAcumula 15 give total 85 and desconto 15. codProd joins iduPreVendaNova
                // and iduVendaNova with a semicolon, or is empty when there is no latest record.
                var obj = new CupomIntegra(){dataCupom = DateTime.Now, tituloCupom = "FidelizaAju", 
                total = valTot - valorAcumula, desconto = valorAcumula, totalSemDesconto = valTot, idCupom = idCupom,referencia = item,
                 codProd = hist != null ? hist.iduPreVendaNova + ";" + hist.iduVendaNova : "", descontoPorcento = 0 };
                l.Add(obj);
            }
   
            return Ok(l);
        }

        [HttpPost("ConcluirFideliza")]
        public ActionResult ConcluirFideliza(int idGlobal, string token, [FromBody]int idCupom)
        {
            if(string.IsNullOrEmpty(token) || token != "<INTEGRA_TOKEN>")
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Token inválido.";
                return Ok(erro);
            }

           // idCupom is the record id that GetFideliza returned. That record is only used to find
           // its dispId.
           var mov = (from it in db.HistRegistrosLocal where it.id == idCupom select it).FirstOrDefault();
           if(mov == null)
           {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Fideliza não localizado.";
                return Ok(erro);
           }

            // All records of that dispId are marked, whatever their idGlobal or inativo values,
            // and each gets the current time as dataBaixado.
            foreach(var item in (from it in db.HistRegistrosLocal where it.dispId == mov.dispId select it))
            {
               item.baixado = true;
               item.dataBaixado = DateTime.Now;
            }

            db.SaveChanges();

            // Success is returned as the body 0. Errors also return HTTP 200, with an
            // ErroValidacaoDado body.
            return Ok(0);
        }

         [HttpPost("ConcluirVariosFideliza")]
        public ActionResult ConcluirVariosFideliza(int idGlobal, string token, [FromBody]string idsCupom)
        {
             if(string.IsNullOrEmpty(token) || token != "<INTEGRA_TOKEN>")
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Token inválido.";
                return Ok(erro);
            }

            // Util.ExtraiValoresInt turns the body string into integer ids. A null or empty result
            // is rejected before any change is made.
            var l = Util.ExtraiValoresInt(idsCupom);
            if(l == null || !l.Any())
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Nenhum identificador de fideliza válido foi informado.";
                return Ok(erro);
            }

            foreach(var idCupom in l)
            {
                var mov = (from it in db.HistRegistrosLocal where it.id == idCupom select it).FirstOrDefault();
                // An unknown id returns at once, before SaveChanges. Records marked for earlier
                // ids in the list are then not stored, so the batch is saved completely or not at
                // all.
                if(mov == null)
                {
                        var erro = new ErroValidacaoDado();
                        erro.titulo = "v";
                        erro.erros = "Fideliza não localizado.";
                        return Ok(erro);
                }

                foreach(var item in (from it in db.HistRegistrosLocal where it.dispId == mov.dispId select it))
                {
                    item.baixado = true;
                    item.dataBaixado = DateTime.Now;
                }
            }

            // One SaveChanges call stores the marks for every id in the list.
            db.SaveChanges();

            return Ok(0);
        }
    }
}
