/*
 * Holds EF Core's record of the current model: PluginInformationDTO with ID, Initialized and
 * PSPType, and MinLoggingLevel with a generated ID and an integer level. When a new migration is
 * added, EF compares the context's model against this snapshot to find the changes, then rewrites
 * the snapshot.
 */
using MelraRen.Core.SQLite.Tables;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace MelraRen.Migrations
{
        [DbContext(typeof(MelveDexContext))]
        class MelveDexContextModelSnapshot : ModelSnapshot
        {
                /// <summary>
                /// Must equal the target model of the newest migration, here
                /// AddMinLoggingLevelClass. If the two drift apart, the next generated migration
                /// will contain spurious or missing changes.
                /// </summary>
                protected override void BuildModel(ModelBuilder modelBuilder)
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

                                            // ID is the text key, so each plugin ID appears in at
                                            // most one row.
                                            b.HasKey("ID");

                                            b.ToTable("PluginInformationDTO");
                                    });

                        modelBuilder.Entity("MelraRen.Core.SQLite.Tables.MinLoggingLevel", b =>
                                    {
                                            b.Property<int>("ID")
                                                .ValueGeneratedOnAdd()
                                                .HasColumnType("INTEGER");

                                            b.Property<int>("LoggingLevel")
                                                .HasColumnType("INTEGER");

                                            b.HasKey("ID");

                                            b.ToTable("MinLoggingLevel");
                                    });
                }
        }
}
