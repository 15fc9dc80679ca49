/*
 * EF Core context over the three local tables; Program.cs binds it to SQLite and creates the
 * schema at startup.
 */
using Microsoft.EntityFrameworkCore;

namespace FidelizaAjuWeb.LocalModels
{
    public class DadosContext : DbContext
    {
        public DadosContext(DbContextOptions<DadosContext> options) : base(options)
        {
        }

        public DbSet<RegistrosLocal> RegistrosLocal { get; set; }
        public DbSet<HistRegistrosLocal> HistRegistrosLocal { get; set; }
        public DbSet<ProdutoLocal> ProdutoLocal { get; set; }

        /// <summary>
        /// EF Core sends the column default only while dataCad is still default(DateTime); a
        /// supplied time, such as a backdated test entry, is stored as given.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // dataCad: hora local do cadastro quando o registro não a informa.
            modelBuilder.Entity<RegistrosLocal>().Property(it => it.dataCad).HasDefaultValueSql("datetime('now', 'localtime')");
            modelBuilder.Entity<HistRegistrosLocal>().Property(it => it.dataCad).HasDefaultValueSql("datetime('now', 'localtime')");
        }
    }
}
