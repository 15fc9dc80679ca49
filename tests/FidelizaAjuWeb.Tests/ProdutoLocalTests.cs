/*
 * Exercises ProdutoLocal create, list, update and delete. The class's tests share one database, so
 * listings across all idGlobal values are checked with Contains rather than exact text.
 */
using System.Net;
using FidelizaAjuWeb.LocalModels;
using FidelizaAjuWeb.MyModels;

namespace FidelizaAjuWeb.Tests
{
    public class ProdutoLocalTests : IClassFixture<Api>
    {
        private readonly Api api;

        public ProdutoLocalTests(Api api)
        {
            this.api = api;
        }

        private Task<ProdutoLocal> Cad(int idGlobal, string codigo, string descricao) =>
            api.Post<ProdutoLocal>("ProdutoLocal/Cad", new ProdutoLocal { idGlobal = idGlobal, codigo = codigo, descricao = descricao });

        [Fact]
        public async Task CadSalvaSemAcentosEValida()
        {
            var p = await Cad(1, "C1", "Café Pão");
            // The stored descricao comes back without accents, as Util.ConverteStringCultural
            // would produce.
            Assert.Equal("Cafe Pao", (await api.Get<ProdutoLocal>("ProdutoLocal/" + p.id)).descricao);

            // A missing codigo is expected to fail with titulo "v"; a missing descricao also
            // fails, and a null body gets its own message.
            var erro = await api.Post<ErroValidacaoDado>("ProdutoLocal/Cad", new ProdutoLocal { descricao = "Sem código" });
            Assert.Equal("v", erro.titulo);
            Assert.NotEmpty(erro.erros);
            Assert.NotEmpty((await api.Post<ErroValidacaoDado>("ProdutoLocal/Cad", new ProdutoLocal { codigo = "C2" })).erros);
            Assert.Equal("Entidade não informada.", (await api.Post<ErroValidacaoDado>("ProdutoLocal/Cad", null)).erros);
        }

        [Fact]
        public async Task GetProdutosLocalFiltraOrdenaEPagina()
        {
            await Cad(2, "X1", "Beta");
            await Cad(2, "X2", "Alfa");
            await Cad(2, "Y", "Gama");
            await Cad(3, "X3", "Delta");

            async Task<string> Lista(string filtro) =>
                string.Join(",", (await api.Get<List<ProdutoLocal>>("ProdutoLocal/GetProdutosLocal?" + filtro)).Select(it => it.descricao));
            // valor=X matches the codigo of X1 and X2, sorted by descricao, so Alfa comes before
            // Beta.
            Assert.Equal("Alfa,Beta", await Lista("idGlobal=2&valor=X"));
            // "am" matches only the descricao Gama, so the filter also searches descricao.
            Assert.Equal("Gama", await Lista("idGlobal=2&valor=am"));
            // Sorted as Alfa, Beta, Gama, so skipping one and taking one gives Beta.
            Assert.Equal("Beta", await Lista("idGlobal=2&skip=1&take=1"));
            // idGlobal=0 is expected to list products of every idGlobal, including Delta of
            // idGlobal 3.
            Assert.Contains("Alfa,Beta,", await Lista("idGlobal=0"));
            Assert.Contains("Delta", await Lista("idGlobal=0"));
        }

        [Fact]
        public async Task AlterarEGetDelProd()
        {
            var p = await Cad(4, "A", "Antigo");
            // Every field is overwritten, idGlobal included, and "Água" is stored as "Agua".
            await api.Post<ProdutoLocal>("ProdutoLocal/Alterar", new ProdutoLocal { id = p.id, idGlobal = 5, codigo = "B", descricao = "Água", valor = 9, valorAcumula = 2 });
            var salvo = await api.Get<ProdutoLocal>("ProdutoLocal/" + p.id);
            Assert.Equal((5, "B", "Agua", 9m, 2m), (salvo.idGlobal, salvo.codigo, salvo.descricao, salvo.valor, salvo.valorAcumula));

            await api.CreateClient().GetAsync("api/ProdutoLocal/GetDelProd?idProd=" + p.id);
            // After GetDelProd the product is gone and reads answer 204. Deleting again still
            // answers 200, and Alterar then reports the product missing.
            Assert.Equal(HttpStatusCode.NoContent, (await api.CreateClient().GetAsync("api/ProdutoLocal/" + p.id)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await api.CreateClient().GetAsync("api/ProdutoLocal/GetDelProd?idProd=" + p.id)).StatusCode);
            var erro = await api.Post<ErroValidacaoDado>("ProdutoLocal/Alterar", new ProdutoLocal { id = p.id, codigo = "B", descricao = "Agua" });
            Assert.Equal("Produto não localizado.", erro.erros);
        }
    }
}
