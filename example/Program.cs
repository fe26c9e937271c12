/*
 * Wires the example host. RequestLogFilter is added to every controller action. CORS and JWT
 * authentication come from configuration, with "Permission" passed as the policy name.
 * PermissionHandler is registered for authorization, and OpenAPI and Swagger documents are served.
 */
using Example;
using Microsoft.AspNetCore.Authorization;
using Rapid.ApiExtensions.Swagger;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.GetConfiguration();

builder.Services.AddControllers(options => options.Filters.Add<RequestLogFilter>());
builder.Services.AddDefaultCors(configuration);
builder.Services.AddJwtAuthentication(configuration, "Permission");
builder.Services.AddTransient<IAuthorizationHandler, PermissionHandler>();
builder.Services.AddOpenApiDoc();
builder.Services.AddSwaggerDoc(o => { o.AddSecurity(); });

var app = builder.Build();
app.UseCors();
app.UseOpenApiDoc();
app.UseSwaggerDoc();
app.UseJwtAuthentication();
app.MapControllers();
app.Run();
