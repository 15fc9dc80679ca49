/*
 * Serves ProdutoLocal products over HTTP: paged search, fetch by id, create, update and delete.
 * Create and update both pass descricao through Util.ConverteStringCultural and validate with
 * Util.ValidarProduto. Validation failures come back as an ErroValidacaoDado with HTTP 200.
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
    public class ProdutoLocalController : Controller
    {
        /// <summary>
        /// Database context passed in through the constructor and shared by all actions.
        /// </summary>
        private DadosContext db;

        public ProdutoLocalController(DadosContext _db)
        {
            db = _db;
        }

         [HttpGet("GetProdutosLocal")]
         public List<ProdutoLocal> GetProdutosLocal(int idGlobal, string valor, int skip = 0, int take = 50)
         {            
             IQueryable<ProdutoLocal> s = db.ProdutoLocal;

             // An idGlobal of 0 or less skips the owner filter, so products of all idGlobal values
             // are searched.
             if(idGlobal > 0)
             {
                s = from it in s where it.idGlobal == idGlobal select it;
             }


            if(!string.IsNullOrEmpty(valor))
            {
                s = from it in s where(it.codigo.Contains(valor) || it.descricao.Contains(valor)) select it;
            }

            // Ordered by descricao before paging, with default pages of 50.
            return s.OrderBy(it => it.descricao).Skip(skip).Take(take).ToList();
         }

        [HttpGet("{id}")]
         public ProdutoLocal Get(int id)
         {            
             // Returns null when no product has this id.
             return (from it in db.ProdutoLocal where it.id == id select it).FirstOrDefault();
         }

        [HttpPost("Alterar")]
        public ActionResult Alterar([FromBody]ProdutoLocal entidade)
        {
            if (entidade == null)
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Entidade não informada.";
                return Ok(erro);
            }
                 
            var obj = (from it in db.ProdutoLocal where it.id == entidade.id select it).FirstOrDefault();
           
            // Validation runs before the existence check. An invalid body is reported as a
            // validation error even if no product has its id.
            var val = Util.ValidarProduto(entidade);
            if(!string.IsNullOrEmpty(val))
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = val;
                return Ok(erro);
            }

            if (obj == null)
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Produto não localizado.";
                return Ok(erro);
            }

            // Only these five fields are copied onto the tracked product, so the stored id stays
            // the same.
            obj.codigo = entidade.codigo;
            obj.descricao = Util.ConverteStringCultural(entidade.descricao);
            obj.idGlobal = entidade.idGlobal;
            obj.valor = entidade.valor;
            obj.valorAcumula = entidade.valorAcumula;
           
            db.SaveChanges();
            // The response is the incoming entidade, so its descricao is the value before
            // ConverteStringCultural, not the stored one.
            return Ok(entidade);
        }

        [HttpPost("Cad")]
        public ActionResult Cad([FromBody]ProdutoLocal entidade)
        {
            if (entidade == null)
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = "Entidade não informada.";
                return Ok(erro);
            }
                 
            // Conversion happens before validation, so ValidarProduto checks the converted
            // descricao, unlike in Alterar.
            entidade.descricao = Util.ConverteStringCultural(entidade.descricao);
            var val = Util.ValidarProduto(entidade);
            if(!string.IsNullOrEmpty(val))
            {
                var erro = new ErroValidacaoDado();
                erro.titulo = "v";
                erro.erros = val;
                return Ok(erro);
            }
                        
            db.ProdutoLocal.Add(entidade);

            db.SaveChanges();

            return Ok(entidade);
        }
        
         [HttpGet("GetDelProd")]
         public ActionResult GetDelProd(int idProd)
         {
             // An unknown idProd removes nothing. SaveChanges still runs and an empty HTTP 200 is
             // returned either way.
             var el = (from it in db.ProdutoLocal where it.id == idProd select it).FirstOrDefault();

             if (el != null)
             {
                 db.ProdutoLocal.Remove(el);
             }

             db.SaveChanges();

             return Ok();
         }
    }
}
