/*
 * Wires up and starts the API. Services are registered first, with the SMS sender and file storage
 * chosen from configuration and JWT bearer authentication built from the Jwt section. After the
 * build, a startup scope creates the database schema if absent and seeds a super admin when none
 * exists. The pipeline then maps domain exceptions to status codes, serves locally stored uploads
 * as static files, and runs authentication and authorization before the controllers, all of which
 * need a signed-in user unless marked anonymous.
 */
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using PotterySaas.Api.Services;
using PotterySaas.Application.Common;
using PotterySaas.Application.Services.Auth;
using PotterySaas.Application.Services.Coding;
using PotterySaas.Application.Services.Customers;
using PotterySaas.Application.Services.Dashboard;
using PotterySaas.Application.Services.Definitions;
using PotterySaas.Application.Services.Invoices;
using PotterySaas.Application.Services.Pricing;
using PotterySaas.Application.Services.Products;
using PotterySaas.Application.Services.Tenants;
using PotterySaas.Application.Services.TenantSettingsService;
using PotterySaas.Domain.Entities;
using PotterySaas.Domain.Enums;
using PotterySaas.Infrastructure.Auth;
using PotterySaas.Infrastructure.Persistence;
using PotterySaas.Infrastructure.Services.Auth;
using PotterySaas.Infrastructure.Services.Customers;
using PotterySaas.Infrastructure.Services.Dashboard;
using PotterySaas.Infrastructure.Services.Definitions;
using PotterySaas.Infrastructure.Services.Invoices;
using PotterySaas.Infrastructure.Services.Products;
using PotterySaas.Infrastructure.Services.Tenants;
using PotterySaas.Infrastructure.Services.TenantSettings;
using PotterySaas.Infrastructure.Sms;
using PotterySaas.Infrastructure.Storage;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var services = builder.Services;

// PostgreSQL through Npgsql with the Default connection string; the context is scoped, so each
// request gets its own.
services.AddDbContext<AppDbContext>(options => options.UseNpgsql(config.GetConnectionString("Default")));
services.AddHttpContextAccessor();
// Scoped, so its cached header tenant lives for one request only.
services.AddScoped<ICurrentTenantService, CurrentTenantService>();

services.AddScoped<IAuthService, AuthService>();
services.AddScoped<ITenantService, TenantService>();
services.AddScoped<ITenantSettingsService, TenantSettingsService>();
services.AddScoped<IDefinitionService, DefinitionService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IInvoiceService, InvoiceService>();
services.AddScoped<IDashboardService, DashboardService>();
// Price and code services are singletons shared by all requests, so they must hold no per-request
// state.
services.AddSingleton<IPriceCalculationService, PriceCalculationService>();
services.AddSingleton<ICodeGenerationService, CodeGenerationService>();

// SMS: ConsoleSmsSender unless Sms:Provider is "Mediana".
services.Configure<MedianaSmsOptions>(config.GetSection("Sms:Mediana"));
if (string.Equals(config["Sms:Provider"], "Mediana", StringComparison.OrdinalIgnoreCase))
    services.AddHttpClient<ISmsSender, MedianaSmsSender>();
else
    services.AddScoped<ISmsSender, ConsoleSmsSender>();

// File storage: LocalFileStorage unless Storage:Provider is "S3".
services.Configure<LocalFileStorageOptions>(config.GetSection("Storage:Local"));
services.Configure<S3FileStorageOptions>(config.GetSection("Storage:S3"));
if (string.Equals(config["Storage:Provider"], "S3", StringComparison.OrdinalIgnoreCase))
{
    // One S3 client for the app's lifetime, built on first use from the bound Storage:S3 options.
    services.AddSingleton<IAmazonS3>(sp =>
    {
        var s3 = sp.GetRequiredService<IOptions<S3FileStorageOptions>>().Value;
        return new AmazonS3Client(new BasicAWSCredentials(s3.AccessKey, s3.SecretKey), new AmazonS3Config
        {
            ServiceURL = s3.ServiceUrl,
            ForcePathStyle = s3.ForcePathStyle,
            AuthenticationRegion = s3.Region,
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED
        });
    });
    services.AddScoped<IFileStorage, S3FileStorage>();
}
else
{
    services.AddScoped<IFileStorage, LocalFileStorage>();
}

// Read once at startup because the bearer validation parameters capture these values; an absent
// Jwt section falls back to default JwtOptions.
var jwt = config.GetSection("Jwt").Get<JwtOptions>() ?? new JwtOptions();
services.Configure<JwtOptions>(config.GetSection("Jwt"));
services.AddScoped<IJwtTokenGenerator, JwtTokenGenerator>();
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwt.Issuer,
        ValidAudience = jwt.Audience,
        IssuerSigningKey = jwt.SigningKey()
    });
services.AddAuthorization();
services.AddControllers();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    // EnsureCreated builds the schema only when the database does not exist; it applies no
    // migrations and leaves an existing schema unchanged.
    db.Database.EnsureCreated();

    // Without a super admin nobody could open a workspace.
    if (!db.Users.IgnoreQueryFilters().Any(u => u.Role == UserRole.SuperAdmin))
    {
        db.Users.Add(new User
        {
            Id = Guid.NewGuid(),
            FullName = config["SuperAdmin:FullName"] ?? "Super Admin",
            PhoneNumber = config["SuperAdmin:PhoneNumber"]!.Trim(),
            Role = UserRole.SuperAdmin,
            CreatedAt = DateTime.UtcNow
        });
        db.SaveChanges();
    }
}

// Registered ahead of static files, authentication and the controllers so their exceptions pass
// through it. NotFoundException maps to 404, RateLimitException to 429 and BusinessRuleException
// to 400, each with its message as a JSON error field; any other exception propagates unchanged.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (Exception ex) when (ex is NotFoundException or BusinessRuleException or RateLimitException)
    {
        context.Response.StatusCode = ex switch
        {
            NotFoundException => StatusCodes.Status404NotFound,
            RateLimitException => StatusCodes.Status429TooManyRequests,
            _ => StatusCodes.Status400BadRequest
        };
        await context.Response.WriteAsJsonAsync(new { error = ex.Message });
    }
});

var localStorage = config.GetSection("Storage:Local").Get<LocalFileStorageOptions>() ?? new LocalFileStorageOptions();
// Creates the upload folder if missing and resolves it to an absolute path for
// PhysicalFileProvider; this runs whichever storage provider is chosen.
var uploadsRoot = Directory.CreateDirectory(Path.GetFullPath(localStorage.RootPath)).FullName;
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(uploadsRoot),
    RequestPath = localStorage.RequestPath
});

app.UseAuthentication();
app.UseAuthorization();
// Every controller requires an authenticated user by default; AuthController opts out with
// AllowAnonymous and TenantsController adds its role check.
app.MapControllers().RequireAuthorization();

app.Run();
