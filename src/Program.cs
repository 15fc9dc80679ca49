/*
 * Registers controllers and DadosContext on SQLite, creates any missing schema inside a startup
 * scope because the context is scoped, then serves requests.
 */
using FidelizaAjuWeb.LocalModels;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddDbContext<DadosContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("Dados")));

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<DadosContext>().Database.EnsureCreated();
}
app.MapControllers();
app.Run();
