/*
 * EF Core migration that creates the MinLoggingLevel table, with an auto-numbered ID and an
 * integer LoggingLevel, and drops it on rollback. Its target model repeats the
 * PluginInformationDTO entity unchanged and adds the new table, so it describes the whole database
 * after this step.
 */
using MelraRen.Core.SQLite.Tables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace MelraRen.Migrations
{
    [DbContext(typeof(MelveDexContext))]
    [Migration("20210527110143_AddMinLoggingLevelClass")]
    public class AddMinLoggingLevelClass : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the table is created and no row is seeded, so the table starts empty.
            migrationBuilder.CreateTable(
                name: "MinLoggingLevel",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LoggingLevel = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on ID is the table's only constraint; LoggingLevel is stored
                    // as a plain integer with no range check.
                    table.PrimaryKey("PK_MinLoggingLevel", x => x.ID);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the whole table on rollback discards any stored level.
            migrationBuilder.DropTable(
                name: "MinLoggingLevel");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "5.0.5");

            modelBuilder.Entity("MelveDex.Domain.ExternalAccessoryManagement.PluginInformationDTO", b =>
                {
                    b.Property<string>("ID")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Initialized")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PSPType")
                        .HasColumnType("INTEGER");

                    b.HasKey("ID");

                    b.ToTable("PluginInformationDTO");
                });

            modelBuilder.Entity("MelraRen.Core.SQLite.Tables.MinLoggingLevel", b =>
                {
                    // ValueGeneratedOnAdd matches the autoincrement column in Up, so EF leaves ID
                    // for SQLite to assign when a row is inserted.
                    b.Property<int>("ID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("LoggingLevel")
                        .HasColumnType("INTEGER");

                    b.HasKey("ID");

                    b.ToTable("MinLoggingLevel");
                });
#pragma warning restore 612, 618
        }
    }
}
