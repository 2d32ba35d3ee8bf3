/*
 * Extends the stock role service so that creating or updating a role also stores a display name
 * taken from the input's extra properties, and adds two ways to list a role's users. Create and
 * update each build or load the role and copy its flags and extra properties. They then apply the
 * display name, check the role manager's result and save the unit of work before mapping the role
 * to a DTO. The paged user listing maps each user, then fills in the leader name and main
 * organization unit name through separate repository lookups, because the mapping profile leaves
 * those fields unset.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;
using Volo.Abp.Identity;
using Volo.Abp.ObjectExtending;
using IdentityRoleDto = Volo.Abp.Identity.IdentityRoleDto;
using IdentityUser = Volo.Abp.Identity.IdentityUser;

namespace IxvoLio.Abp.Identity;
public class IdentityRoleAppService:Volo.Abp.Identity.IdentityRoleAppService,IIdentityRoleAppService
{
    
    /// <summary>
    /// The three repositories below serve only the user-listing methods; role creation and update
    /// go through the inherited RoleManager.
    /// </summary>
    private readonly IIdentityRoleRepository _roleRepository;
    private readonly IIdentityUserRepository _userRepository;
    private readonly IOrganizationUnitRepository _unitRepository;
    public IdentityRoleAppService(IdentityRoleManager roleManager, IIdentityRoleRepository roleRepository,IIdentityUserRepository userRepository,IOrganizationUnitRepository unitRepository) : base(roleManager, roleRepository)
    {
        _roleRepository = roleRepository;
        _userRepository = userRepository;
        _unitRepository = unitRepository;
    }

    /// <summary>
    /// 获取属于该角色的所有用户
    /// </summary>
    [Authorize("AbpIdentity.Roles")]
    public async Task<IEnumerable<IdentitySampleUserDto>> GetSimpleUsersAsync(Guid id)
    {
        // This unpaged query returns every user in the role at once, and the mapping leaves the
        // leader and main unit fields empty.
        var users = await _roleRepository.GetUsersAsync(id);
        return ObjectMapper.Map<List<IdentityUser>, List<IdentitySampleUserDto>>(users);
    }
    
    
    [Authorize("AbpIdentity.Roles.Create")]
    public override async Task<IdentityRoleDto> CreateAsync(IdentityRoleCreateDto input)
    {

        var role = new Volo.Abp.Identity.IdentityRole(
            GuidGenerator.Create(),
            input.Name,
            CurrentTenant.Id
        )
        {
            IsDefault = input.IsDefault,
            IsPublic = input.IsPublic
        };

        // The generic extra-property copy runs first and the dedicated display-name setter runs
        // after it.
        input.MapExtraPropertiesTo(role);
        
        // The `is {}` pattern skips both a missing key and a null value, and any other value is
        // stored through ToString, so a number 5 becomes "5".
        if (input.ExtraProperties.GetOrDefault("DisPlayName") is {} disPlayName)
        {
            role.SetDisPlayName(disPlayName.ToString()!);
        }

        (await RoleManager.CreateAsync(role)).CheckErrors();
        
        // Saving here makes database errors surface inside this call, before the DTO is built.
        await CurrentUnitOfWork.SaveChangesAsync();
        return ObjectMapper.Map<Volo.Abp.Identity.IdentityRole, IdentityRoleDto>(role);
    }

    [Authorize("AbpIdentity.Roles.Update")]
    public override async Task<IdentityRoleDto> UpdateAsync(Guid id, IdentityRoleUpdateDto input)
    {

        var role = await RoleManager.GetByIdAsync(id);
        // The stamp is set only when the client sent one, which lets an outdated stamp be detected
        // when the role is updated.
        role.SetConcurrencyStampIfNotNull(input.ConcurrencyStamp);

        (await RoleManager.SetRoleNameAsync(role, input.Name)).CheckErrors();

        // The flags are taken from the input as given, so a request that leaves them out resets
        // them to false.
        role.IsDefault = input.IsDefault;
        role.IsPublic = input.IsPublic;

        input.MapExtraPropertiesTo(role);
        
        if (input.ExtraProperties.GetOrDefault("DisPlayName") is {} disPlayName)
        {
            role.SetDisPlayName(disPlayName.ToString()!);
        }

        (await RoleManager.UpdateAsync(role)).CheckErrors();
        
        await CurrentUnitOfWork.SaveChangesAsync();
        return ObjectMapper.Map<Volo.Abp.Identity.IdentityRole, IdentityRoleDto>(role);
    }

    public async Task<ListResultDto<IdentitySampleUserDto>> GetUsersAsync(Guid id, GetIdentityRoleUsersInput input)
    {
        // The count uses the same filter as the page query, so usersCount is the total across all
        // pages, while users holds only the current page.
        var users = await _roleRepository.GetUsersAsync(id,input.Sorting,input.MaxResultCount,input.SkipCount,input.Filter);
        var usersCount = await _roleRepository.GetUsersCountAsync(id, input.Filter);
        List<IdentitySampleUserDto> result = new List<IdentitySampleUserDto>();
        foreach (var item in users)
        {
            var dto = ObjectMapper.Map<IdentityUser, IdentitySampleUserDto>(item);
            // Each user on the page can cost up to two extra queries: one for the leader's name
            // and one for the main unit's full display name.
            dto.Leader = item.GetLeader();
            if (dto.Leader.HasValue)
            {
                dto.LeaderName= await _userRepository.GetNameAsync(dto.Leader.Value);
            }
            
            var mainOuId = item.GetMainOrganizationUnit();
            // A user without a main unit keeps both MainOrganizationUnit fields null.
            if (mainOuId.HasValue)
            {
                var mainOuName = await _unitRepository.GetFullDisplayNameAsync(mainOuId.Value);
                dto.MainOrganizationUnitId = mainOuId;
                dto.MainOrganizationUnitName = mainOuName;
            }
            result.Add(dto);

        }

        return new PagedResultDto<IdentitySampleUserDto>(usersCount, result);
    }
}
