using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using MelveDex.Domain;
using MelraRen.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MelraRen
{
        /// <summary>
        /// Hosts the web API controllers, the real-time hub at the site root and the admin tool
        /// under /Admin, with one named CORS policy for the admin origins.
        /// </summary>
        public class Startup
        {
                public Startup(IConfiguration configuration)
                {
                        Configuration = configuration;
                }

                public IConfiguration Configuration;

                readonly string MyAllowSpecificOrigins = "_myAllowSpecificOrigins";

                // This method gets called by the runtime. Use this method to add services to the container.
                public void ConfigureServices(IServiceCollection services)
                {
                        services.AddControllers();

                        // Reads the "MelveDex" section; if that section is absent, settings is
                        // null and the next line throws before any service is registered.
                        var settings = Configuration.GetSection("MelveDex").Get<PayServiceSettings>();

                        var origins = settings.AdminUI?.Split(';');

                        services.AddCors(options =>
                        {
                                options.AddPolicy(
                                                  name: MyAllowSpecificOrigins,
                                                  builder =>
                                                  {
                                                          // Credentials are allowed, so explicit origins are
                                                          // required here; a wildcard origin cannot be
                                                          // combined with AllowCredentials.
                                                          builder.WithOrigins(origins ?? new[] { "" })
                                                                          .AllowAnyMethod()
                                                                          .AllowAnyHeader()
                                                                          .AllowCredentials();
                                                  });
                        });

                        var signalRBuilder = services.AddSignalR(hubOptions => {
                                hubOptions.EnableDetailedErrors = true;
                        });

                        signalRBuilder.AddJsonProtocol(options =>
                        {
                                // A null naming policy keeps hub payload property names in their
                                // C# casing instead of camelCase, so clients must match that
                                // casing.
                                options.PayloadSerializerOptions.PropertyNamingPolicy = null;
                        });

                        // The same settings instance that configured CORS is shared with every
                        // consumer.
                        services.AddSingleton(settings);
                        services.AddHostedService<PayService>();
                }

                // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
                public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
                {
                        if (env.IsDevelopment())
                        {
                                app.UseDeveloperExceptionPage();
                        }
                        else
                        {
                                app.UseHsts();
                        }

                        // The admin tool folder sits beside the assembly; the path is found by
                        // cutting "MelraRen.dll" out of the assembly location, so renaming the
                        // assembly breaks this lookup.
                        app.UseFileServer(new FileServerOptions()
                        {
                                FileProvider = new PhysicalFileProvider(Path.Combine(Assembly.GetExecutingAssembly().Location.Replace("MelraRen.dll", ""), "MelveDexAdminTool")),
                                RequestPath = new Microsoft.AspNetCore.Http.PathString("/Admin"),
                                EnableDefaultFiles = true,
                                EnableDirectoryBrowsing = true
                        });

                        app.UseRouting();

                        // CORS must come after UseRouting and before UseEndpoints for the policy
                        // to apply to endpoints.
                        app.UseCors(MyAllowSpecificOrigins);

                        app.UseEndpoints(endpoints =>
                        {
                                endpoints.MapControllers();
                                // The hub is mapped to the empty path, so it shares the root with
                                // controllers and their routes must not collide with it.
                                endpoints.MapHub<MelveDex>("");
                        });
                }
        }
}
