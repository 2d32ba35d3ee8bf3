// Stand-in for Volo.Abp.Identity: entities, in-memory repositories, managers, DTOs, service bases, module.
using AutoMapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectExtending;

namespace Volo.Abp.Identity;

public class IdentityUser : AggregateRoot
{
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public bool PhoneNumberConfirmed { get; set; }
    /// <summary>
    /// Role ids are kept as a plain list here; ABP's IdentityUser holds a collection of
    /// IdentityUserRole entries.
    /// </summary>
    public List<Guid> Roles { get; } = new();
    public Guid[] OrganizationUnits { get; set; } = [];
}

public class IdentityRole : AggregateRoot
{
    /// <summary>
    /// tenantId is ignored here; ABP's IdentityRole stores it as TenantId.
    /// </summary>
    public IdentityRole(Guid id, string name, Guid? tenantId = null) => (Id, Name) = (id, name);
    public string Name { get; set; }
    public bool IsDefault { get; set; }
    public bool IsPublic { get; set; }
}

public class OrganizationUnit : AggregateRoot
{
    public Guid? ParentId { get; set; }
    public string DisplayName { get; set; }
}

public class IdentitySecurityLog : AggregateRoot
{
    public Guid? UserId { get; set; }
    public string UserName { get; set; }
    public string Action { get; set; }
    public string ClientIpAddress { get; set; }
    public string BrowserInfo { get; set; }
    public DateTime CreationTime { get; set; }
}

public interface IIdentityUserRepository : IBasicRepository<IdentityUser>
{
    Task<List<IdentityUser>> GetListAsync(string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0,
        string filter = null, Guid? roleId = null, string phoneNumber = null);
}

public interface IIdentityRoleRepository : IBasicRepository<IdentityRole> { }
public interface IOrganizationUnitRepository : IBasicRepository<OrganizationUnit> { }

public interface IIdentitySecurityLogRepository : IBasicRepository<IdentitySecurityLog>
{
    Task<List<IdentitySecurityLog>> GetListAsync(string sorting, int maxResultCount, int skipCount,
        DateTime? startTime, DateTime? endTime, string action, Guid? userId);
    Task<long> GetCountAsync(DateTime? startTime, DateTime? endTime, string action, Guid? userId);
    Task<IdentitySecurityLog> GetByUserIdAsync(Guid id, Guid userId);
}

public class IdentityUserRepository : InMemoryRepository<IdentityUser>, IIdentityUserRepository
{
    public Task<List<IdentityUser>> GetListAsync(string sorting, int maxResultCount, int skipCount, string filter, Guid? roleId, string phoneNumber) =>
        PageAsync(user => (filter.IsNullOrWhiteSpace() || new[] { user.UserName, user.Name, user.Email, user.PhoneNumber }
                .Any(text => text?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true))
            && (roleId == null || user.Roles.Contains(roleId.Value)) && (phoneNumber == null || user.PhoneNumber == phoneNumber),
            sorting, nameof(IdentityUser.UserName), maxResultCount, skipCount);
}

public class IdentityRoleRepository : InMemoryRepository<IdentityRole>, IIdentityRoleRepository { }
public class OrganizationUnitRepository : InMemoryRepository<OrganizationUnit>, IOrganizationUnitRepository { }

public class IdentitySecurityLogRepository : InMemoryRepository<IdentitySecurityLog>, IIdentitySecurityLogRepository
{
    public Task<List<IdentitySecurityLog>> GetListAsync(string sorting, int maxResultCount, int skipCount,
        DateTime? startTime, DateTime? endTime, string action, Guid? userId) =>
        PageAsync(log => !(log.CreationTime < startTime || log.CreationTime >= endTime)
            && (action.IsNullOrWhiteSpace() || log.Action == action) && (userId == null || log.UserId == userId),
            sorting, "CreationTime desc", maxResultCount, skipCount);

    public async Task<long> GetCountAsync(DateTime? startTime, DateTime? endTime, string action, Guid? userId) =>
        (await GetListAsync(null, int.MaxValue, 0, startTime, endTime, action, userId)).Count;

    public async Task<IdentitySecurityLog> GetByUserIdAsync(Guid id, Guid userId) =>
        await FindAsync(id) is { } log && log.UserId == userId ? log : null;
}

public class IdentityUserManager(IIdentityUserRepository userRepository) : ITransientDependency
{
    public Task<IdentityUser> GetByIdAsync(Guid id) => userRepository.GetAsync(id);
    /// <summary>
    /// User names are compared exactly here; ASP.NET Core Identity looks users up by normalized
    /// name, so case does not matter there.
    /// </summary>
    public async Task<IdentityUser> FindByNameAsync(string userName) =>
        (await userRepository.GetListAsync()).FirstOrDefault(user => user.UserName == userName);
    public async Task<IdentityUser> FindByEmailAsync(string email) =>
        (await userRepository.GetListAsync()).FirstOrDefault(user => string.Equals(user.Email, email, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// No security stamp is renewed here, unlike ASP.NET Core Identity's SetPhoneNumberAsync.
    /// </summary>
    public Task<IdentityResult> SetPhoneNumberAsync(IdentityUser user, string phoneNumber)
    {
        (user.PhoneNumber, user.PhoneNumberConfirmed) = (phoneNumber, false);
        return UpdateAsync(user);
    }

    public Task SetOrganizationUnitsAsync(IdentityUser user, params Guid[] organizationUnitIds)
    {
        user.OrganizationUnits = organizationUnitIds;
        return UpdateAsync(user);
    }

    public Task<IdentityResult> UpdateAsync(IdentityUser user) => IdentityRoleManager.Succeeded(userRepository.UpdateAsync(user));
}

public static class IdentityResultExtensions
{
    public static void CheckErrors(this IdentityResult identityResult)
    {
        if (!identityResult.Succeeded) throw new AbpException(string.Join(", ", identityResult.Errors.Select(error => error.Description)));
    }
}

public class IdentityUserStore : ITransientDependency
{
    public Task SetPhoneNumberConfirmedAsync(IdentityUser user, bool confirmed) => Task.FromResult(user.PhoneNumberConfirmed = confirmed);
}

public class IdentityRoleManager(IIdentityRoleRepository roleRepository) : ITransientDependency
{
    public Task<IdentityRole> GetByIdAsync(Guid id) => roleRepository.GetAsync(id);
    public Task<IdentityResult> CreateAsync(IdentityRole role) => Succeeded(roleRepository.InsertAsync(role));
    /// <summary>
    /// Only Name is set here; ABP's manager also updates the normalized role name.
    /// </summary>
    public Task<IdentityResult> SetRoleNameAsync(IdentityRole role, string name) => Succeeded(Task.FromResult(role.Name = name));
    public Task<IdentityResult> UpdateAsync(IdentityRole role) => Succeeded(roleRepository.UpdateAsync(role));

    /// <summary>
    /// This reports success as soon as the store task completes; ASP.NET Core Identity managers run
    /// validators and can return failed results, which CheckErrors turns into exceptions.
    /// </summary>
    internal static async Task<IdentityResult> Succeeded(Task store)
    {
        await store;
        return IdentityResult.Success;
    }
}

public class IdentityRoleCreateDto : ExtensibleObject
{
    public string Name { get; set; }
    public bool IsDefault { get; set; }
    public bool IsPublic { get; set; }
}

public class IdentityRoleUpdateDto : IdentityRoleCreateDto
{
    public string ConcurrencyStamp { get; set; }
}

public class IdentityRoleDto : ExtensibleEntityDto<Guid>
{
    public string Name { get; set; }
}

public class IdentityUserDto : ExtensibleEntityDto<Guid>
{
    public string Name { get; set; }
}

public interface IIdentityRoleAppService : IApplicationService { }
public interface IIdentityUserAppService : IApplicationService { }

public abstract class IdentityAppServiceBase : ApplicationService { }

public abstract class IdentityRoleAppService(IdentityRoleManager roleManager, IIdentityRoleRepository roleRepository)
    : IdentityAppServiceBase, IIdentityRoleAppService
{
    protected IdentityRoleManager RoleManager { get; } = roleManager;
    public abstract Task<IdentityRoleDto> CreateAsync(IdentityRoleCreateDto input);
    public abstract Task<IdentityRoleDto> UpdateAsync(Guid id, IdentityRoleUpdateDto input);
}

public abstract class IdentityUserAppService(IdentityUserManager userManager, IIdentityUserRepository userRepository,
    IIdentityRoleRepository roleRepository, IOptions<IdentityOptions> identityOptions, Authorization.Permissions.IPermissionChecker permissionChecker)
    : IdentityAppServiceBase, IIdentityUserAppService
{
    protected IdentityUserManager UserManager { get; } = userManager;
    protected IIdentityUserRepository UserRepository { get; } = userRepository;
    protected IOptions<IdentityOptions> IdentityOptions { get; } = identityOptions;
}

public class AbpIdentityApplicationModuleAutoMapperProfile : Profile
{
    public AbpIdentityApplicationModuleAutoMapperProfile() => CreateMap<IdentityUser, IdentityUserDto>();
}

public class IdentityOptionsManager(IOptionsFactory<IdentityOptions> factory) : Options.AbpDynamicOptionsManager<IdentityOptions>(factory)
{
    /// <summary>
    /// The options are left unchanged here; ABP's IdentityOptionsManager fills them from identity
    /// settings.
    /// </summary>
    protected override Task OverrideOptionsAsync(string name, IdentityOptions options) => Task.CompletedTask;
}

public class AbpIdentityApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<AbpIdentityApplicationModule>();
        Configure<AbpAutoMapperOptions>(options => options.AddMaps<AbpIdentityApplicationModule>(validate: true));
        context.Services.AddAbpDynamicOptions<IdentityOptions, IdentityOptionsManager>();
    }

    // Stands in for ABP's Autofac property injection into application services.
    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        for (var i = 0; i < services.Count; i++)
        {
            if (services[i] is { ImplementationType: { } type } descriptor && type.IsAssignableTo(typeof(ApplicationService)))
                services[i] = ServiceDescriptor.Describe(descriptor.ServiceType, provider =>
                {
                    var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                    service.LazyServiceProvider = new AbpLazyServiceProvider(provider);
                    return service;
                }, descriptor.Lifetime);
        }
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context) =>
        context.ServiceProvider.GetRequiredService<ObjectMapping.IObjectMapper>();
}
