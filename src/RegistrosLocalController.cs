/*
 * An ASP.NET Core API controller that reads, updates, creates and deletes RegistrosLocal rows
 * through an injected DadosContext. Most endpoints scope rows by idGlobal and a dispositivo value.
 * Several of the reads skip rows flagged inativo, but not all of them. GetRegInfoDado and
 * GetCartoesDado build per-dispositivo counts and sums. Cad and GetAtuVenda write through
 * SaveChanges, and Cad also calls the Util helpers GetValAcumula and GetTransferir before it
 * inserts.
 */
#region Usings

using FidelizaAjuWeb.Helpers;
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;

#endregion

namespace FidelizaAjuWeb.Controllers
{
    [Route("api/[controller]")]
    public class RegistrosLocalController : Controller
    {
        /// <summary>
        /// Context injected by the constructor and shared by every action in the request; all
        /// writes are persisted only by its SaveChanges.
        /// </summary>
        private DadosContext db;

        public RegistrosLocalController(DadosContext _db)
        {
            db = _db;
        }

        [HttpGet("GetAtuVenda")]
        public ActionResult GetAtuVenda(string iduPreVenda, string iduVenda, decimal valor, decimal valorAcumula)
        {
            RegistrosLocal entidade = null;
            // iduVenda takes priority over iduPreVenda; when both are empty no lookup runs,
            // entidade stays null, and the result is false.
            if (!String.IsNullOrEmpty(iduVenda))
            {
                entidade = db.RegistrosLocal.FirstOrDefault(it => it.iduVenda == iduVenda);
            }
            else if (!String.IsNullOrEmpty(iduPreVenda))
            {
                entidade = db.RegistrosLocal.FirstOrDefault(it => it.iduPreVenda == iduPreVenda);
            }

            if (entidade == null)
            {
                return Ok(false);
            }

            // The check runs after the lookup, so a zero or negative valor returns false without
            // saving anything. valorAcumula is not checked and is stored as given.
            if (valor <= 0)
            {
                return Ok(false);
            }

            entidade.valor = valor;
            entidade.valorAcumula = valorAcumula;

            db.SaveChanges();
            return Ok(true);
        }

        [HttpGet("GetRegistrosLocal")]
        public List<RegistrosLocal> GetRegistrosLocal(Int32 idGlobal, String valor, int skip = 0, int take = 50)
        {
            // Unlike most reads here, this one does not exclude inativo rows.
            var query = db.RegistrosLocal.Where(it => it.idGlobal == idGlobal);

            if (!String.IsNullOrEmpty(valor))
            {
                // Substring match on either codigo or descricao, so valor "12" matches codigo
                // "A123" as well as any descricao that contains "12".
                query = query.Where(it => it.codigo.Contains(valor) || it.descricao.Contains(valor));
            }

            // Ordering before Skip/Take makes the pages follow descricao order; skip=50, take=50
            // returns the 51st through 100th rows.
            return query
                .OrderBy(it => it.descricao)
                .Skip(skip)
                .Take(take)
                .ToList();
        }

        [HttpGet("GetRegistroLocal")]
        public RegistrosLocal GetRegistroLocal(Int32 idGlobal, string referencia, string dispositivo, string codigo)
        {
            // Returns null when no active row matches all four keys exactly.
            return db.RegistrosLocal
                .Where(it => it.idGlobal == idGlobal &&
                                        it.referencia == referencia &&
                                        it.dispositivo == dispositivo &&
                                        it.codigo == codigo &&
                                        !it.inativo)
                .FirstOrDefault();
        }

        [HttpGet("GetRegistroLocalVenda")]
        public RegistrosLocal GetRegistroLocalVenda(Int32 idGlobal, string referencia, string dispositivo,
                                                    string iduPreVenda, string iduVenda)
        {


            RegistrosLocal entidade = null;

            // Because && binds tighter than ||, each filter here reads as (referencia and
            // dispositivo both match) OR the sale id matches, still limited to idGlobal and active
            // rows. When both ids are given, only iduVenda is used in the query and iduPreVenda is
            // ignored.
            if (!String.IsNullOrEmpty(iduPreVenda) && !String.IsNullOrEmpty(iduVenda))
            {
                entidade = db.RegistrosLocal
                    .Where(it => it.idGlobal == idGlobal &&
                                 (it.referencia == referencia &&
                                  it.dispositivo == dispositivo || it.iduVenda == iduVenda) &&
                                 !it.inativo)
                    .FirstOrDefault();
            }
            else
            {
                if (!String.IsNullOrEmpty(iduPreVenda))
                {
                    entidade = db.RegistrosLocal
                        .Where(it => it.idGlobal == idGlobal &&
                                     (it.referencia == referencia &&
                                      it.dispositivo == dispositivo || it.iduPreVenda == iduPreVenda) &&
                                     !it.inativo)
                        .FirstOrDefault();
                }
                else
                {
                    if (!String.IsNullOrEmpty(iduVenda))
                    {
                        entidade = db.RegistrosLocal
                            .Where(it => it.idGlobal == idGlobal &&
                                         (it.referencia == referencia &&
                                          it.dispositivo == dispositivo || it.iduVenda == iduVenda) &&
                                         !it.inativo)
                            .FirstOrDefault();
                    }
                    else
                    {

                        // Fallback when neither id is supplied: only the referencia and
                        // dispositivo pair is matched.
                        entidade = db.RegistrosLocal
                            .Where(it => it.idGlobal == idGlobal &&
                                         it.referencia == referencia &&
                                         it.dispositivo == dispositivo &&
                                         !it.inativo)
                            .FirstOrDefault();
                    }
                }
            }

            return entidade;
        }

        [HttpGet("GetRegInfoDado")]
        public RegInfoDado GetRegInfoDado(Int32 idGlobal, String dispositivo, int validadeDias)
        {
            var ret = new RegInfoDado();
            // The IQueryable is not materialized, so each Count, Sum, Any, Min and FirstOrDefault
            // below runs as its own database query.
            var query = db.RegistrosLocal.Where(it => it.dispositivo == dispositivo &&
                                                      !it.inativo &&
                                                      it.idGlobal == idGlobal);
            ret.tot = query.Count();
            ret.acumulado = query.Sum(it => it.valorAcumula);
            ret.valorTot = query.Sum(it => it.valor);
            // With no matching rows, dataMin, dataMax, vencido, reg and regUm keep their default
            // values.
            if (query.Any())
            {
                ret.dataMin = query.Min(it => it.dataCad);
                // Expiry is counted from the earliest dataCad. With validadeDias 30 and an
                // earliest record 31 days old, dataMax lies one day in the past and vencido
                // becomes true.
                ret.dataMax = ret.dataMin.Value.AddDays(validadeDias);
                if (ret.dataMax < DateTime.Now)
                {
                    ret.vencido = true;
                }
                ret.reg = query.FirstOrDefault();
                // Picks the first active row that has a non-empty dispId, which can differ from
                // reg.
                ret.regUm = query.FirstOrDefault(it => it.dispId != "" && it.dispId != null);
            }
            return ret;
        }

        [HttpGet("GetValAcumula")]
        public ActionResult GetValAcumula(Int32 idGlobal, String dispositivo)
        {
            return Ok(Util.GetValAcumula(idGlobal, dispositivo, db));
        }

        [HttpGet("GetTransferir")]
        public ActionResult GetTransferir(Int32 idGlobal, String dispositivo, string iduPreVendaNova, string iduVendaNova)
        {
            Util.GetTransferir(idGlobal, dispositivo, iduPreVendaNova, iduVendaNova, db);
            return Ok();
        }

        [HttpPost("Cad")]
        public ActionResult Cad(int posicoesCartao, [FromBody] RegistrosLocal entidade)
        {
            // A missing body still returns 200, with an ErroValidacaoDado payload instead of an
            // error status.
            if (entidade == null)
            {
                var err = new ErroValidacaoDado();
                err.titulo = "v";
                err.erros = "Entidade não informada.";
                return Ok(err);
            }

            var regInfoDado = Util.GetValAcumula(entidade.idGlobal, entidade.dispositivo, db);
            // When the existing count reaches the card size, for example posicoesCartao 10 and tot
            // 10, GetTransferir runs with the new entity's sale ids and the new entity gets a
            // fresh six-character dispId.
            if (regInfoDado != null && regInfoDado.tot >= posicoesCartao)
            {
                // Transferir para o novo registro.
                Util.GetTransferir(entidade.idGlobal, entidade.dispositivo, entidade.iduPreVenda, entidade.iduVenda, db);
                entidade.dispId = Util.RandomString(6);
            }

            // Matches every row with this dispositivo across all idGlobal values. The token
            // overwrites are tracked and saved together with the insert by the single SaveChanges
            // below.
            var queryV = db.RegistrosLocal.Where(it => it.dispositivo == entidade.dispositivo);
            if (queryV.Any())
            {
                foreach (var item in queryV)
                {
                    item.token = entidade.token;
                }
            }

            db.RegistrosLocal.Add(entidade);
            db.SaveChanges();

            return Ok(entidade);
        }

        [HttpGet("GetCartoesDado")]
        public List<CartoesDado> GetCartoesDado(int idGlobal, string valor, int posCar, int skip, int take)
        {
            var ret = new List<CartoesDado>();

            List<string> dispositivos = null;
            if (!String.IsNullOrEmpty(valor))
            {
                // Skip and Take page over distinct dispositivo values, not over rows. A non-empty
                // valor keeps only devices with a row whose dispId contains it.
                dispositivos = db.RegistrosLocal.Where(it => it.idGlobal == idGlobal && it.dispId.Contains(valor)).Select(it => it.dispositivo).Distinct().Skip(skip).Take(take).ToList();
            } else
            {
                dispositivos = db.RegistrosLocal.Where(it => it.idGlobal == idGlobal).Select(it => it.dispositivo).Distinct().Skip(skip).Take(take).ToList();
            }

            foreach (var item in dispositivos)
            {
                // tot is the card size supplied by the caller, and quant counts only active rows
                // for this device and idGlobal.
                var cartao = new CartoesDado
                {
                    dispositivo = item,
                    tot = posCar,
                    quant = db.RegistrosLocal.Where(it => it.dispositivo == item && it.idGlobal == idGlobal && !it.inativo).Count()
                };

                // token and dispId come from the first row carrying a dispId, and this search does
                // not exclude inactive rows.
                var itemDispId = db.RegistrosLocal.Where(it => it.dispositivo == item &&
                        it.dispId != "" && it.dispId != null &&
                        it.idGlobal == idGlobal).FirstOrDefault();
                if (itemDispId != null)
                {
                    cartao.token = itemDispId.token;
                    cartao.dispId = itemDispId.dispId;
                }

                cartao.acumulado = db.RegistrosLocal.Where(it => it.dispositivo == item && !it.inativo && it.idGlobal == idGlobal).Sum(it => it.valorAcumula);
                // Remaining slots, for example posCar 10 and quant 7 gives 3. The value goes
                // negative if quant exceeds posCar.
                cartao.falta = cartao.tot - cartao.quant;
                ret.Add(cartao);
            }

            return ret;
        }

        [HttpGet("GetRegLocal")]
        public List<RegistrosLocal> GetRegLocal(Int32 idGlobal, String dispositivo, int skip = 0, int take = 50)
        {
            // Returns active rows for one device, newest dataCad first.
            return db.RegistrosLocal.Where(it => it.idGlobal == idGlobal && it.dispositivo == dispositivo && !it.inativo)
                .OrderByDescending(it => it.dataCad)
                .Skip(skip)
                .Take(take)
                .ToList();
        }

        [HttpGet("GetDelReg")]
        public ActionResult GetDelReg(Int32 idReg)
        {
            // This is a physical delete rather than setting inativo. An unknown id still returns
            // Ok, and SaveChanges then runs with nothing pending.
            var entidade = db.RegistrosLocal.FirstOrDefault(it => it.id == idReg);
            if (entidade != null)
            {
                db.RegistrosLocal.Remove(entidade);
            }
            db.SaveChanges();
            return Ok();
        }
    }
}
