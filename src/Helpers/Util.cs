/*
 * Small helpers plus two operations on the active RegistrosLocal rows of one idGlobal and
 * dispositivo. GetValAcumula totals those rows. GetTransferir copies them into HistRegistrosLocal
 * and sets inativo, so a later GetValAcumula on the same pair counts zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;

namespace FidelizaAjuWeb.Helpers
{
    public static class Util
    {
        public static List<int> ExtraiValoresInt(string valor)
        {
            // Each digit run becomes one number, so "a12b3" gives [12, 3] and null gives an empty
            // list; a digit run beyond int range makes int.Parse throw.
            return Regex.Matches(valor ?? "", @"\d+").Select(m => int.Parse(m.Value)).ToList();
        }

        public static string ValidarProduto(ProdutoLocal entidade)
        {
            // The first failing check wins, codigo before descricao, and an empty string means the
            // product passed.
            if (string.IsNullOrWhiteSpace(entidade.codigo))
            {
                return "Código do produto não informado.";
            }

            if (string.IsNullOrWhiteSpace(entidade.descricao))
            {
                return "Descrição do produto não informada.";
            }

            return "";
        }

        public static string ConverteStringCultural(string valor)
        {
            if (valor == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            // FormD splits "é" into "e" plus a NonSpacingMark, which is dropped; FormC then
            // recomposes what is left, so "Café Pão" becomes "Cafe Pao".
            foreach (var c in valor.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RandomString(int tamanho)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Each character is drawn independently, and tamanho 0 gives an empty string.
            return new string(Enumerable.Range(0, tamanho).Select(i => chars[Random.Shared.Next(chars.Length)]).ToArray());
        }

        public static RegInfoDado GetValAcumula(int idGlobal, string dispositivo, DadosContext db)
        {
            // This stays a query, so Count and both Sums each run separately against the database;
            // rows with valor 10 and 20 and valorAcumula 1 and 2 give tot 2, acumulado 3 and
            // valorTot 30.
            var query = db.RegistrosLocal.Where(it => it.idGlobal == idGlobal && it.dispositivo == dispositivo && !it.inativo);
            return new RegInfoDado
            {
                tot = query.Count(),
                acumulado = query.Sum(it => it.valorAcumula),
                valorTot = query.Sum(it => it.valor)
            };
        }

        public static void GetTransferir(int idGlobal, string dispositivo, string iduPreVendaNova, string iduVendaNova, DadosContext db)
        {
            var regs = db.RegistrosLocal.Where(it => it.idGlobal == idGlobal && it.dispositivo == dispositivo && !it.inativo).ToList();
            // Keeps the card's first non-empty dispId, or makes a new six-character one, and
            // stamps it on every copy so the history groups under one card.
            var dispId = regs.Select(it => it.dispId).FirstOrDefault(it => !string.IsNullOrEmpty(it)) ?? RandomString(6);

            foreach (var reg in regs)
            {
                // id is left for the database to assign, the passed sale identifiers replace the
                // row's own, and dataCad keeps the original time.
                db.HistRegistrosLocal.Add(new HistRegistrosLocal
                {
                    idGlobal = reg.idGlobal,
                    codigo = reg.codigo,
                    descricao = reg.descricao,
                    referencia = reg.referencia,
                    dispositivo = reg.dispositivo,
                    token = reg.token,
                    dispId = dispId,
                    iduPreVendaNova = iduPreVendaNova,
                    iduVendaNova = iduVendaNova,
                    valor = reg.valor,
                    valorAcumula = reg.valorAcumula,
                    dataCad = reg.dataCad
                });
                reg.inativo = true;
            }

            // One SaveChanges writes the copies and the inativo flags together.
            db.SaveChanges();
        }
    }
}
