/*
 * First EF Core migration: creates PluginInformationDTO with a text ID as primary key and an
 * integer PSPType, and drops it on rollback.
 */
using MelraRen.Core.SQLite.Tables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace MelraRen.Migrations
{
        [DbContext(typeof(MelveDexContext))]
        [Migration("20210407090143_InitialCreate")]
        public class InitialCreate : Migration
        {
                protected override void Up(MigrationBuilder migrationBuilder)
                {
                        // With IF NOT EXISTS, this raw SQL succeeds even when the database already
                        // has this table. WITHOUT ROWID stores rows keyed directly by the text ID
                        // rather than by a hidden rowid.
                        migrationBuilder.Sql(@"
                CREATE TABLE IF NOT EXISTS PluginInformationDTO (
	                ID TEXT PRIMARY KEY,
   	                PSPType INTEGER NOT NULL
                ) WITHOUT ROWID;
            ");
                }

                protected override void Down(MigrationBuilder migrationBuilder)
                {
                        migrationBuilder.DropTable(
                            name: "PluginInformationDTO");
                }

                /// <summary>
                /// The model after this step has only ID and PSPType; the later migrations' models
                /// add Initialized and the MinLoggingLevel table.
                /// </summary>
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
                        modelBuilder
                            .HasAnnotation("ProductVersion", "5.0.5");

                        modelBuilder.Entity("MelveDex.Domain.ExternalAccessoryManagement.PluginInformationDTO", b =>
                        {
                                b.Property<string>("ID")
                                    .HasColumnType("TEXT");

                                b.Property<int>("PSPType")
                                    .HasColumnType("INTEGER");

                                b.HasKey("ID");

                                b.ToTable("PluginInformationDTO");
                        });
                }
        }
}
