/*
 * Seeds history rows and checks Integra's coupon listing and settlement. Each test uses its own
 * idGlobal, so the class's shared database doesn't mix their rows.
 */
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;

namespace FidelizaAjuWeb.Tests
{
    public class IntegraTests : IClassFixture<Api>
    {
        /// <summary>
        /// Sent on every Integra call; a different token is expected to return "Token inválido.".
        /// </summary>
        private const string Token = "token=%3CINTEGRA_TOKEN%3E";
        private readonly Api api;

        public IntegraTests(Api api)
        {
            this.api = api;
        }

        /// <summary>
        /// dispositivo and dispId get the same value, and the fixed pv and v identifiers are
        /// expected back joined as codProd "pv;v".
        /// </summary>
        private Task<HistRegistrosLocal> Hist(int idGlobal, string dispId, decimal valor, decimal valorAcumula, DateTime dataCad) =>
            api.Post<HistRegistrosLocal>("HistRegistrosLocal/Cad", new HistRegistrosLocal
            {
                idGlobal = idGlobal, dispositivo = dispId, dispId = dispId, valor = valor, valorAcumula = valorAcumula,
                dataCad = dataCad, iduPreVendaNova = "pv", iduVendaNova = "v"
            });

        private Task<List<CupomIntegra>> Cupons(int idGlobal, string filtro = "") =>
            api.Get<List<CupomIntegra>>($"Integra/GetFideliza?idGlobal={idGlobal}&{Token}{filtro}");

        [Fact]
        public async Task GetFidelizaUmCupomPorCartao()
        {
            // Yesterday at 10:00, so both C1 entries fall on one calendar day for the data filter.
            var ontem = DateTime.Today.AddDays(-1).AddHours(10);
            await Hist(22, "C1", 10, 1, ontem);
            var ultimo = await Hist(22, "C1", 20, 2, ontem.AddHours(1));
            // A default dataCad lets the database default fill in the current local time, which
            // places C2 on today.
            await Hist(22, "C2", 30, 3, default);

            var cupons = await Cupons(22);
            Assert.Equal(2, cupons.Count);
            var c = cupons.Single(it => it.referencia == "C1");
            // C1 sums valor 10 + 20 = 30 and valorAcumula 1 + 2 = 3, so total is 30 - 3 = 27, and
            // idCupom is the later entry's id.
            Assert.Equal((27m, 3m, 30m, ultimo.id, "pv;v"), (c.total, c.desconto, c.totalSemDesconto, c.idCupom, c.codProd));
            Assert.Equal("C1", Assert.Single(await Cupons(22, $"&data={ontem:yyyy-MM-dd}")).referencia);
            Assert.Equal("C2", Assert.Single(await Cupons(22, $"&data={DateTime.Today:yyyy-MM-dd}")).referencia);
            Assert.Equal("Token inválido.", (await api.Get<ErroValidacaoDado>("Integra/GetFideliza?idGlobal=22&token=errado")).erros);
        }

        [Fact]
        public async Task ConcluirFidelizaBaixaOCartao()
        {
            var h = await Hist(23, "C23", 10, 1, DateTime.Now);
            // The body is the history id, and 0 means success. Afterwards the card has no coupon,
            // and its row is baixado with dataBaixado set.
            Assert.Equal(0, await api.Post<int>($"Integra/ConcluirFideliza?idGlobal=23&{Token}", h.id));

            Assert.Empty(await Cupons(23));
            var salvo = Assert.Single(await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegLocal?idGlobal=23&dispositivo=C23"));
            Assert.True(salvo.baixado);
            Assert.NotNull(salvo.dataBaixado);
            Assert.Equal("Fideliza não localizado.", (await api.Post<ErroValidacaoDado>($"Integra/ConcluirFideliza?idGlobal=23&{Token}", 999999)).erros);
        }

        [Fact]
        public async Task ConcluirVariosFidelizaBaixaOsCartoes()
        {
            var a = await Hist(24, "A24", 10, 1, DateTime.Now);
            var b = await Hist(24, "B24", 10, 1, DateTime.Now);
            await Hist(24, "C24", 10, 1, DateTime.Now);

            // Ids travel as one semicolon-separated string. A24 and B24 are settled, leaving C24
            // as the only coupon, and text with no id is rejected.
            Assert.Equal(0, await api.Post<int>($"Integra/ConcluirVariosFideliza?idGlobal=24&{Token}", $"{a.id};{b.id}"));
            Assert.Equal("C24", Assert.Single(await Cupons(24)).referencia);
            var erro = await api.Post<ErroValidacaoDado>($"Integra/ConcluirVariosFideliza?idGlobal=24&{Token}", "nenhum");
            Assert.Equal("Nenhum identificador de fideliza válido foi informado.", erro.erros);
        }
    }
}
