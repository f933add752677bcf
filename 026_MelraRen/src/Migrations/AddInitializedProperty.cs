/*
 * EF Core migration that adds the non-null boolean column Initialized to PluginInformationDTO and
 * removes it again on rollback. BuildTargetModel records the model as it stands after this step:
 * ID, Initialized and PSPType.
 */
using MelraRen.Core.SQLite.Tables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace MelraRen.Migrations
{
        [DbContext(typeof(MelveDexContext))]
        [Migration("20210407091145_AddInitializedProperty")]
        public class AddInitializedProperty : Migration
        {
                protected override void Up(MigrationBuilder migrationBuilder)
                {
                        // SQLite has no boolean type, so the flag is stored as INTEGER. The
                        // default of false gives every existing row 0, which lets the column be
                        // NOT NULL without touching old data.
                        migrationBuilder.AddColumn<bool>(
                            name: "Initialized",
                            table: "PluginInformationDTO",
                            type: "INTEGER",
                            nullable: false,
                            defaultValue: false);
                }

                protected override void Down(MigrationBuilder migrationBuilder)
                {
                        migrationBuilder.DropColumn(
                            name: "Initialized",
                            table: "PluginInformationDTO");
                }

                /// <summary>
                /// Must match the model at this point in the migration chain, so it has no
                /// MinLoggingLevel table yet; a later migration adds that.
                /// </summary>
                protected override void BuildTargetModel(ModelBuilder modelBuilder)
                {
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
                }
        }
}
