/*
 * Entity Framework Core context for the service's SQLite file, exposing the plugin and log-level
 * tables. Every new instance locates the file and makes sure the schema exists.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;

namespace MelraRen.Core.SQLite.Tables
{
    public class MelveDexContext : DbContext
    {
        readonly string fileName = "serviceDB.db";
        private readonly string localFilePath;
        internal DbSet<PluginInformationDTO> PluginInformationDTO { get; set; }
        public DbSet<MinLoggingLevel> MinLoggingLevel { get; set; }
        public MelveDexContext() : base()
        {
            // The DLL name in the assembly path is swapped for serviceDB.db, e.g. dir/MelraRen.dll
            // gives Data Source=dir/serviceDB.db.
            string path = "Data Source=" + Assembly.GetExecutingAssembly().Location;
            localFilePath = path.Replace("MelraRen.dll", fileName);

            // localFilePath must already be set here, because first use of Database runs
            // OnConfiguring, which reads it.
            Database.Migrate();
            Database.EnsureCreated();

            try
            {
                var databaseCreator = Database.GetService<IDatabaseCreator>() as RelationalDatabaseCreator;
                // Any error from creating tables is ignored, so construction still succeeds.
                databaseCreator.CreateTables();
            }
            catch (Exception)
            {
            }
        }
        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseSqlite(localFilePath);

        }
    }
}
