// The host: starts the application with the module, seeds in-memory data and signs alice in.
using IxvoLio.Abp.Identity;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Identity;
using Volo.Abp.Users;

/// <summary>
/// Result of StartAsync: the running application, which the caller must shut down, plus the seeded
/// entities whose ids and fields the example and tests compare against.
/// </summary>
public record ExampleData(IAbpApplicationWithInternalServiceProvider Application, IdentityUser Boss, IdentityUser Alice, IdentityRole Role, OrganizationUnit Sales, IdentitySecurityLog[] Logs);

public static class ExampleHost
{
    /// <summary>
    /// Creates and initializes a new application, so each call gets its own singleton repositories.
    /// It then seeds a role, two nested units, two users and three security logs.
    /// </summary>
    public static async Task<ExampleData> StartAsync()
    {
        var application = await AbpApplicationFactory.CreateAsync<IxvoLioAbpIdentityApplicationModule>();
        await application.InitializeAsync();
        T Get<T>() => application.ServiceProvider.GetRequiredService<T>();
        // Fully qualified because this module and Volo.Abp.Identity both declare
        // IIdentityRoleRepository, and both namespaces are imported.
        var role = await Get<IxvoLio.Abp.Identity.IIdentityRoleRepository>().InsertAsync(new(Guid.NewGuid(), "staff"));
        var company = await Get<IOrganizationUnitRepository>().InsertAsync(new() { DisplayName = "Company" });
        var sales = await Get<IOrganizationUnitRepository>().InsertAsync(new() { DisplayName = "Sales", ParentId = company.Id });
        var boss = new IdentityUser { UserName = "boss", Name = "Boss", Email = "boss@example.com", Roles = { role.Id } };
        var alice = new IdentityUser { UserName = "alice", Name = "alice", Email = "alice@example.com", PhoneNumber = "13800138000", Roles = { role.Id } };
        // Boss already has an id before being inserted, because AggregateRoot assigns one at
        // construction.
        alice.SetProperty("Leader", boss.Id.ToString());
        alice.SetMainOrganizationUnit(sales.Id);
        foreach (var user in new[] { boss, alice }) await Get<IIdentityUserRepository>().InsertAsync(user);
        // Alice gets a Login with a mobile browser string and a later Logout without one; Boss's
        // Login comes last.
        IdentitySecurityLog[] logs = [
            new() { UserId = alice.Id, Action = "Login", CreationTime = new(2026, 1, 1),
                BrowserInfo = "Mozilla/5.0 (Linux; Android 14; Pixel 8) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Mobile Safari/537.36" },
            new() { UserId = alice.Id, Action = "Logout", CreationTime = new(2026, 2, 1) },
            new() { UserId = boss.Id, Action = "Login", CreationTime = new(2026, 3, 1) }];
        foreach (var log in logs) await Get<IIdentitySecurityLogRepository>().InsertAsync(log);
        ((CurrentUser)Get<ICurrentUser>()).Id = alice.Id;
        // Alice was made the signed-in user just above, through the stub CurrentUser's settable
        // Id.
        return new(application, boss, alice, role, sales, logs);
    }
}
