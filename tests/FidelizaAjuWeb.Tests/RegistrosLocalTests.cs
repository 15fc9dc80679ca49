/*
 * Exercises the RegistrosLocal endpoints: saving entries onto a device's card, lookups, value
 * updates, totals, transfer to history and deletion. The class's tests share one database, so each
 * test uses its own idGlobal and device names. Several checks read the HistRegistrosLocal
 * endpoints to confirm what moved into history.
 */
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;

namespace FidelizaAjuWeb.Tests
{
    public class RegistrosLocalTests : IClassFixture<Api>
    {
        private readonly Api api;

        public RegistrosLocalTests(Api api)
        {
            this.api = api;
        }

        /// <summary>
        /// posicoesCartao is sent in the query and defaults to 10, so most tests never fill a card.
        /// </summary>
        private Task<RegistrosLocal> Cad(RegistrosLocal reg, int posicoesCartao = 10) =>
            api.Post<RegistrosLocal>("RegistrosLocal/Cad?posicoesCartao=" + posicoesCartao, reg);

        private Task<List<RegistrosLocal>> Lista(string url) => api.Get<List<RegistrosLocal>>("RegistrosLocal/" + url);

        [Fact]
        public async Task CadPassaCartaoCheioParaOHistorico()
        {
            RegistrosLocal ultimo = null;
            for (var i = 1; i <= 3; i++)
            {
                // A card of two positions: the third entry is expected to push the first two into
                // history and stay active itself.
                ultimo = await Cad(new RegistrosLocal { idGlobal = 6, dispositivo = "D6", token = "t" + i, valor = 10, valorAcumula = i, iduPreVenda = "pv" + i, iduVenda = "v" + i }, 2);
            }

            // No dispId was given, so a six-character one is expected, matching
            // Util.RandomString(6).
            Assert.Equal(6, ultimo.dispId.Length);
            var regs = await Lista("GetRegistrosLocal?idGlobal=6");
            // In id order, the first two rows are inactive and the third is active.
            Assert.Equal(new[] { true, true, false }, regs.OrderBy(it => it.id).Select(it => it.inativo));
            // Every row, inactive ones included, is expected to carry the latest token, t3.
            Assert.All(regs, it => Assert.Equal("t3", it.token));
            // Only the active third entry is listed for the device.
            Assert.Equal(ultimo.id, Assert.Single(await Lista("GetRegLocal?idGlobal=6&dispositivo=D6")).id);

            var hist = await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegistrosLocal?idGlobal=6");
            // History holds the first two entries, with valorAcumula 1 and 2, and not the third
            // entry's 3.
            Assert.Equal(new[] { 1m, 2m }, hist.Select(it => it.valorAcumula).Order());
            Assert.NotNull(hist[0].dispId);
            // Both copies share one dispId, carry the third entry's pv3 and v3 identifiers, and
            // are not baixado.
            Assert.All(hist, it => Assert.Equal((hist[0].dispId, "pv3", "v3", false), (it.dispId, it.iduPreVendaNova, it.iduVendaNova, it.baixado)));
        }

        [Fact]
        public async Task ConsultasDeRegistros()
        {
            var a = await Cad(new RegistrosLocal { idGlobal = 7, codigo = "K1", descricao = "b", referencia = "r1", dispositivo = "D7", iduVenda = "v1" });
            var b = await Cad(new RegistrosLocal { idGlobal = 7, codigo = "K2", descricao = "a", referencia = "r2", dispositivo = "D7", iduPreVenda = "pv2" });
            var c = await Cad(new RegistrosLocal { idGlobal = 7, codigo = "Z", descricao = "c", referencia = "r3", dispositivo = "E7" });

            async Task<string> Descricoes(string filtro) => string.Join(",", (await Lista("GetRegistrosLocal?idGlobal=7&" + filtro)).Select(it => it.descricao));
            // valor=K matches K1 and K2 but not Z; the expected order is b's "a", then a's "b".
            Assert.Equal("a,b", await Descricoes("valor=K"));
            Assert.Equal("b", await Descricoes("skip=1&take=1"));

            Assert.Equal(b.id, (await api.Get<RegistrosLocal>("RegistrosLocal/GetRegistroLocal?idGlobal=7&referencia=r2&dispositivo=D7&codigo=K2")).id);
            // GetRegistroLocalVenda is expected to find a row by iduVenda or by iduPreVenda, or,
            // with neither, by referencia and dispositivo.
            Assert.Equal(a.id, (await api.Get<RegistrosLocal>("RegistrosLocal/GetRegistroLocalVenda?idGlobal=7&iduVenda=v1")).id);
            Assert.Equal(b.id, (await api.Get<RegistrosLocal>("RegistrosLocal/GetRegistroLocalVenda?idGlobal=7&iduPreVenda=pv2")).id);
            Assert.Equal(c.id, (await api.Get<RegistrosLocal>("RegistrosLocal/GetRegistroLocalVenda?idGlobal=7&referencia=r3&dispositivo=E7")).id);
        }

        [Fact]
        public async Task GetAtuVendaAtualizaValores()
        {
            await Cad(new RegistrosLocal { idGlobal = 10, dispositivo = "D10", iduPreVenda = "pv10", iduVenda = "v10", valor = 1 });
            await Cad(new RegistrosLocal { idGlobal = 10, dispositivo = "E10", valor = 1 });

            // The row is found by iduVenda or iduPreVenda and gets both new values, so its final
            // state is the second call's 60 and 6.
            Assert.True(await api.Get<bool>("RegistrosLocal/GetAtuVenda?iduVenda=v10&valor=50&valorAcumula=5"));
            Assert.True(await api.Get<bool>("RegistrosLocal/GetAtuVenda?iduPreVenda=pv10&valor=60&valorAcumula=6"));
            // Expected false for an unknown iduVenda, for valor 0, and with no sale identifier at
            // all, and in each case the row is left unchanged.
            Assert.False(await api.Get<bool>("RegistrosLocal/GetAtuVenda?iduVenda=outra&valor=50&valorAcumula=5"));
            Assert.False(await api.Get<bool>("RegistrosLocal/GetAtuVenda?iduVenda=v10&valor=0&valorAcumula=5"));
            Assert.False(await api.Get<bool>("RegistrosLocal/GetAtuVenda?valor=70&valorAcumula=7"));

            var reg = Assert.Single(await Lista("GetRegLocal?idGlobal=10&dispositivo=D10"));
            Assert.Equal((60m, 6m), (reg.valor, reg.valorAcumula));
        }

        [Fact]
        public async Task GetValAcumulaEGetRegInfoDadoSomamOCartao()
        {
            // Backdated 40 days, so it sets dataMin and drives the expiry checks below.
            await Cad(new RegistrosLocal { idGlobal = 11, dispositivo = "D11", valor = 10, valorAcumula = 1, dataCad = DateTime.Now.AddDays(-40) });
            await Cad(new RegistrosLocal { idGlobal = 11, dispositivo = "D11", valor = 20, valorAcumula = 2, dispId = "CARD11" });

            var soma = await api.Get<RegInfoDado>("RegistrosLocal/GetValAcumula?idGlobal=11&dispositivo=D11");
            // Two entries give tot 2, acumulado 1 + 2 = 3 and valorTot 10 + 20 = 30.
            Assert.Equal((2, 3m, 30m), (soma.tot, soma.acumulado, soma.valorTot));

            var info = await api.Get<RegInfoDado>("RegistrosLocal/GetRegInfoDado?idGlobal=11&dispositivo=D11&validadeDias=60");
            // With 60 days of validity, dataMax is dataMin plus 60 and the 40-day-old card has not
            // expired; regUm carries the CARD11 dispId.
            Assert.Equal((2, 3m, 30m, false, "CARD11"), (info.tot, info.acumulado, info.valorTot, info.vencido, info.regUm.dispId));
            Assert.True(info.dataMin < DateTime.Now.AddDays(-39));
            Assert.Equal(info.dataMin.Value.AddDays(60), info.dataMax);
            Assert.NotNull(info.reg);
            // With 30 days of validity, the 40 days since dataMin exceed it, so vencido is true.
            Assert.True((await api.Get<RegInfoDado>("RegistrosLocal/GetRegInfoDado?idGlobal=11&dispositivo=D11&validadeDias=30")).vencido);
        }

        [Fact]
        public async Task GetTransferirLevaOCartaoComSeuDispId()
        {
            await Cad(new RegistrosLocal { idGlobal = 13, dispositivo = "D13", valor = 10, dispId = "CARD13" });
            await Cad(new RegistrosLocal { idGlobal = 13, dispositivo = "D13", valor = 20 });
            // After the transfer the device has no active entries, and both copies are found under
            // CARD13, the dispId that only the first entry carried. Both copies also carry the new
            // pv and v identifiers.
            await api.CreateClient().GetAsync("api/RegistrosLocal/GetTransferir?idGlobal=13&dispositivo=D13&iduPreVendaNova=pv&iduVendaNova=v");

            Assert.Equal(0, (await api.Get<RegInfoDado>("RegistrosLocal/GetValAcumula?idGlobal=13&dispositivo=D13")).tot);
            var hist = await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegLocal?idGlobal=13&dispositivo=CARD13");
            Assert.Equal(new[] { 10m, 20m }, hist.Select(it => it.valor).Order());
            Assert.All(hist, it => Assert.Equal(("pv", "v"), (it.iduPreVendaNova, it.iduVendaNova)));
        }

        [Fact]
        public async Task GetCartoesDadoUmPorDispositivo()
        {
            await Cad(new RegistrosLocal { idGlobal = 14, dispositivo = "D14", token = "tk", dispId = "AB14", valor = 9, valorAcumula = 1 });
            await Cad(new RegistrosLocal { idGlobal = 14, dispositivo = "D14", token = "tk", valor = 9, valorAcumula = 2 });
            await Cad(new RegistrosLocal { idGlobal = 14, dispositivo = "E14", dispId = "CD14", valorAcumula = 5 });

            // valor=AB matches dispId AB14. D14's second entry has no dispId but still counts,
            // giving quant 2, falta 5 - 2 = 3 and acumulado 1 + 2 = 3.
            var c = Assert.Single(await api.Get<List<CartoesDado>>("RegistrosLocal/GetCartoesDado?idGlobal=14&valor=AB&posCar=5&skip=0&take=10"));
            Assert.Equal(("D14", "AB14", "tk", 2, 3, 3m), (c.dispositivo, c.dispId, c.token, c.quant, c.falta, c.acumulado));
            // Without a filter there is one card per dispositivo: D14 and E14.
            Assert.Equal(2, (await api.Get<List<CartoesDado>>("RegistrosLocal/GetCartoesDado?idGlobal=14&posCar=5&skip=0&take=10")).Count);
        }

        [Fact]
        public async Task GetRegLocalOrdenaEGetDelRegApaga()
        {
            var velho = await Cad(new RegistrosLocal { idGlobal = 15, dispositivo = "D15", dataCad = DateTime.Now.AddDays(-1) });
            var novo = await Cad(new RegistrosLocal { idGlobal = 15, dispositivo = "D15" });
            // Newest dataCad comes first, so novo precedes the backdated velho.
            Assert.Equal(new[] { novo.id, velho.id }, (await Lista("GetRegLocal?idGlobal=15&dispositivo=D15")).Select(it => it.id));

            await api.CreateClient().GetAsync("api/RegistrosLocal/GetDelReg?idReg=" + novo.id);
            Assert.Equal(velho.id, Assert.Single(await Lista("GetRegLocal?idGlobal=15&dispositivo=D15")).id);
            // Deleting a row that no longer exists still answers 200.
            Assert.Equal(System.Net.HttpStatusCode.OK, (await api.CreateClient().GetAsync("api/RegistrosLocal/GetDelReg?idReg=" + novo.id)).StatusCode);
        }
    }
}
