/*
 * xUnit tests that start a fresh seeded example host for each test through IAsyncLifetime and shut
 * it down afterwards, so one test's changes to users, roles or logs do not reach another. They
 * drive the user, role and security-log services and the object mapper, and compare results
 * against the seeded role, users, units and logs.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;
using Volo.Abp.ObjectMapping;
using Xunit;

namespace IxvoLio.Abp.Identity.Tests;

public class SecurityTests : IAsyncLifetime
{
    private ExampleData _data;

    public async Task InitializeAsync() => _data = await ExampleHost.StartAsync();
    public Task DisposeAsync() => _data.Application.ShutdownAsync();
    private T Get<T>() => _data.Application.ServiceProvider.GetRequiredService<T>();
    private IdentityUserAppService Users => Get<IdentityUserAppService>();
    private IdentityRoleAppService Roles => Get<IdentityRoleAppService>();

    [Fact]
    public void Start_loads_the_modules() => Assert.Contains(_data.Application.Modules, module => module.Type == typeof(IxvoLioAbpIdentityDomainModule));

    [Fact]
    public async Task Look_up_picks_id_email_mobile_or_user_name()
    {
        // Four filters must all resolve to Alice: her id as text, her email in upper case, her
        // mobile number and her user name.
        foreach (var filter in new[] { _data.Alice.Id.ToString(), "ALICE@example.com", "13800138000", "alice" })
            Assert.Equal("Company/Sales", (await Users.GetSimpleUserAsync(filter)).MainOrganizationUnitName);
        Assert.Null(await Users.GetSimpleUserAsync("nobody"));
    }

    [Fact]
    public async Task Search_filters_users() => Assert.Single(await Users.SearchSimpleUserAsync("ALI"), user => user.Id == _data.Alice.Id);

    [Fact]
    public async Task Extra_property_is_written_read_and_removed()
    {
        // Leader is stored here as a Guid object rather than as text as in the seed; it is
        // expected to resolve to Alice's Name.
        await Users.UpdateUserExtraPropertyAsync(_data.Boss.Id, new() { Prop = "Leader", Data = _data.Alice.Id });
        Assert.Equal("alice", (await Users.GetSimpleUserAsync(_data.Boss.Id)).LeaderName);
        await Users.UpdateUserExtraPropertyAsync(_data.Boss.Id, new() { Prop = "Leader" });
        Assert.Null(await Users.GetUserExtraPropertyAsync(_data.Boss.Id, "Leader"));
    }

    [Fact]
    public async Task Rename_refuses_a_blank_name()
    {
        Assert.Equal("Big Boss", (await Users.UpdateNameAsync(_data.Boss.Id, "Big Boss")).Name);
        await Assert.ThrowsAsync<ArgumentException>(() => Users.UpdateNameAsync(_data.Boss.Id, " "));
    }

    [Fact]
    public async Task New_phone_number_is_confirmed_and_a_name_equal_to_the_user_name_follows_it()
    {
        // Alice's Name "alice" equals her user name, so it is expected to become the new number
        // "139". Boss's "Boss" differs from "boss" by case, so it stays. The check reads the
        // seeded object, which works because the in-memory repository keeps that same instance.
        Assert.Equal("139", (await Users.UpdatePhoneNumberAsync(_data.Alice.Id, "139")).Name);
        Assert.True(_data.Alice.PhoneNumberConfirmed);
        Assert.Equal("Boss", (await Users.UpdatePhoneNumberAsync(_data.Boss.Id, "137")).Name);
    }

    [Fact]
    public async Task First_organization_unit_becomes_the_main_one()
    {
        // Company, the parent of Sales, comes first, so it must become Boss's main unit; its path
        // is just "Company" because it has no parent.
        await Users.SetOrganizationUnitsAsync(_data.Boss.Id, new() { OrganizationUnitIds = [_data.Sales.ParentId.Value, _data.Sales.Id] });
        Assert.Equal("Company", (await Users.GetSimpleUserAsync(_data.Boss.Id)).MainOrganizationUnitName);
    }

    [Fact]
    public async Task Role_is_created_with_display_name() =>
        Assert.Equal("Admins", (await Roles.CreateAsync(new() { Name = "admin", ExtraProperties = { ["DisPlayName"] = "Admins" } })).ExtraProperties["DisPlayName"]);

    [Fact]
    public async Task Role_is_updated_with_display_name()
    {
        var role = await Roles.UpdateAsync(_data.Role.Id, new() { Name = "root", ExtraProperties = { ["DisPlayName"] = "Roots" } });
        Assert.Equal(("root", "Roots"), (_data.Role.Name, role.ExtraProperties["DisPlayName"]));
    }

    [Fact]
    public async Task Role_users_are_filtered_with_the_count_of_all_matches()
    {
        Assert.Equal(2, (await Roles.GetSimpleUsersAsync(_data.Role.Id)).Count());
        var page = (PagedResultDto<IdentitySampleUserDto>)await Roles.GetUsersAsync(_data.Role.Id, new() { Filter = "ALI" });
        // The filter keeps only Alice, so TotalCount is 1, and her leader and main unit resolve to
        // "Boss" and "Company/Sales".
        Assert.Equal((1, "Boss", "Company/Sales"), (page.TotalCount, page.Items.Single().LeaderName, page.Items[0].MainOrganizationUnitName));
    }

    [Fact]
    public async Task Security_logs_are_filtered_and_the_browser_parsed()
    {
        var logs = Get<IdentitySecurityLogAppService>();
        var mine = (await logs.MyListAsync(new())).Items;
        // Alice's logs come newest first. The Logout has no BrowserInfo, so its parsed fields are
        // null; the Login's user-agent is expected to parse into browser, OS and device values.
        Assert.Equal(("Logout", null, "Chrome Mobile", "Android", "Pixel 8"), (mine[0].Action, mine[0].ClientUA, mine[1].ClientUA, mine[1].ClientOS, mine[1].ClientDevice));
        // The third log belongs to Boss; with Alice signed in, looking it up by id is expected to
        // give null.
        Assert.Null(await logs.GetAsync(_data.Logs[2].Id));
        Assert.Equal(2, (await logs.GetListAsync(new() { Action = "Login" })).TotalCount);
        // The window starts after Alice's Login and ends before Boss's Login, so only the Logout
        // falls inside it.
        Assert.Equal("Logout", (await logs.GetListAsync(new() { StartOn = new(2026, 1, 2), EndOn = new(2026, 2, 15) })).Items.Single().Action);
    }

    [Fact]
    public void Organization_unit_maps_with_leader_and_secretary()
    {
        _data.Sales.SetProperty("Secretary", _data.Alice.Id.ToString());
        Assert.Equal(_data.Alice.Id, Get<IObjectMapper>().Map<OrganizationUnit, OrganizationUnitDto>(_data.Sales).Secretary);
        Assert.Equal("Sales", Get<IObjectMapper>().Map<OrganizationUnit, OrganizationUnitSimpleDto>(_data.Sales).DisplayName);
    }
}
