/*
 * Exercises the HistRegistrosLocal endpoints against one test database shared by the class. Each
 * test uses its own idGlobal, so rows from the other test don't leak into its queries.
 */
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;

namespace FidelizaAjuWeb.Tests
{
    public class HistRegistrosLocalTests : IClassFixture<Api>
    {
        private readonly Api api;

        public HistRegistrosLocalTests(Api api)
        {
            this.api = api;
        }

        /// <summary>
        /// Returns the row as the server sends it back, with its assigned id.
        /// </summary>
        private Task<HistRegistrosLocal> Cad(HistRegistrosLocal hist) => api.Post<HistRegistrosLocal>("HistRegistrosLocal/Cad", hist);

        [Fact]
        public async Task CadPassaOTokenAoDispositivo()
        {
            await Cad(new HistRegistrosLocal { idGlobal = 17, dispositivo = "D17", token = "velho" });
            // Same device with a new token: both rows are expected to end up with "novo", so
            // saving rewrites the token of the device's earlier rows.
            await Cad(new HistRegistrosLocal { idGlobal = 17, dispositivo = "D17", token = "novo" });

            var hist = await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegistrosLocal?idGlobal=17");
            Assert.Equal(new[] { "novo", "novo" }, hist.Select(it => it.token));
        }

        [Fact]
        public async Task ConsultasDoHistorico()
        {
            var h1 = await Cad(new HistRegistrosLocal { idGlobal = 18, codigo = "K1", descricao = "b", referencia = "r", dispositivo = "D", dispId = "CA", valorAcumula = 1, dataCad = DateTime.Now.AddDays(-2) });
            var h2 = await Cad(new HistRegistrosLocal { idGlobal = 18, codigo = "K2", descricao = "a", referencia = "r", dispositivo = "D", dispId = "CA", valorAcumula = 2, dataCad = DateTime.Now.AddDays(-1) });
            // This row is inativo and is the only one under dispId CB, which the lookups below
            // rely on.
            await Cad(new HistRegistrosLocal { idGlobal = 18, codigo = "Z", descricao = "c", referencia = "r", dispositivo = "D", dispId = "CB", valorAcumula = 4, inativo = true });

            async Task<string> Descricoes(string filtro) =>
                string.Join(",", (await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegistrosLocal?idGlobal=18&" + filtro)).Select(it => it.descricao));
            // valor=K matches K1 and K2; the expected order is h2's "a", then h1's "b".
            Assert.Equal("a,b", await Descricoes("valor=K"));
            Assert.Equal("b", await Descricoes("skip=1&take=1"));

            Assert.Equal(h1.id, (await api.Get<HistRegistrosLocal>("HistRegistrosLocal/GetRegistroLocal?referencia=r&dispositivo=D&codigo=K1")).id);
            // The only Z row is inactive, so the lookup is expected to answer 204 No Content.
            Assert.Equal(204, (int)(await api.CreateClient().GetAsync("api/HistRegistrosLocal/GetRegistroLocal?referencia=r&dispositivo=D&codigo=Z")).StatusCode);

            // Here dispositivo is matched against dispId CA, newest dataCad first, so h2 comes
            // before h1.
            var ids = (await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegLocal?idGlobal=18&dispositivo=CA")).Select(it => it.id);
            Assert.Equal(new[] { h2.id, h1.id }, ids);
            Assert.Empty(await api.Get<List<HistRegistrosLocal>>("HistRegistrosLocal/GetHistRegLocal?idGlobal=18&dispositivo=CB"));

            // CA holds two entries with valorAcumula 1 + 2. With posCar 5 that gives quant 2,
            // falta 5 - 2 = 3 and acumulado 3, and the inactive CB still counts as a second card.
            var cartoes = await api.Get<List<CartoesDado>>("HistRegistrosLocal/GetCartoesDado?idGlobal=18&posCar=5&skip=0&take=10");
            var ca = cartoes.Single(it => it.dispId == "CA");
            Assert.Equal((2, 3, 3m), (ca.quant, ca.falta, ca.acumulado));
            Assert.Equal(2, cartoes.Count);
            // valor=B matches dispId CB but not CA.
            Assert.Equal("CB", Assert.Single(await api.Get<List<CartoesDado>>("HistRegistrosLocal/GetCartoesDado?idGlobal=18&valor=B&posCar=5&skip=0&take=10")).dispId);
        }
    }
}
