/*
 * Starts the seeded example host and prints Alice's lookup by mobile number with her leader and
 * main unit. It then prints the members of the seeded role and the security logs listed for the
 * signed-in user, with their parsed browser fields, and shuts the application down.
 */
using IxvoLio.Abp.Identity;
using Microsoft.Extensions.DependencyInjection;

var data = await ExampleHost.StartAsync();
T Get<T>() => data.Application.ServiceProvider.GetRequiredService<T>();
var user = await Get<IdentityUserAppService>().GetSimpleUserAsync("13800138000");
Console.WriteLine($"{user.UserName}: leader {user.LeaderName}, unit {user.MainOrganizationUnitName}");
var members = await Get<IdentityRoleAppService>().GetUsersAsync(data.Role.Id, new());
Console.WriteLine($"{data.Role.Name}: {string.Join(", ", members.Items.Select(member => member.UserName))}");
foreach (var log in (await Get<IdentitySecurityLogAppService>().MyListAsync(new())).Items)
    Console.WriteLine($"{log.Action}: {log.ClientUA}, {log.ClientOS}, {log.ClientDevice}");
await data.Application.ShutdownAsync();
