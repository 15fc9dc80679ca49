/*
 * Test host: each factory points the Dados connection string at a fresh temp file, and its helpers
 * prefix api/ and read JSON.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace FidelizaAjuWeb.Tests
{
    // O programa como Program.cs o monta, com um arquivo SQLite novo por classe de teste.
    public class Api : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Dados"] = "Data Source=" + arquivo }));
        }

        public Task<T> Get<T>(string url) => CreateClient().GetFromJsonAsync<T>("api/" + url);

        public async Task<T> Post<T>(string url, object corpo)
        {
            // A null body goes out as empty JSON content, not the literal null, and the tests
            // expect that to yield "Entidade não informada.".
            HttpContent conteudo = corpo == null ? new StringContent("", null, "application/json") : JsonContent.Create(corpo);
            var resposta = await CreateClient().PostAsync("api/" + url, conteudo);
            // The body is read whatever the status, so error payloads deserialize as
            // ErroValidacaoDado.
            return await resposta.Content.ReadFromJsonAsync<T>();
        }
    }
}
