/*
 * Serves security log pages either for the signed-in user or, with the users permission, for any
 * user filter. Both list paths lead into GetPageListAsync. That method counts matching logs first
 * and fetches and maps a page only when the count is positive. It then fills the client browser,
 * device and OS fields by parsing each entry's stored user-agent string. GetAsync fetches a single
 * entry matched against the current user.
 */
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using UAParser;
using UserAgentParser = UAParser.Parser;

namespace IxvoLio.Abp.Identity;

[Authorize]
public class IdentitySecurityLogAppService:IdentityAppServiceBase,IIdentitySecurityLogAppService
{
    private readonly IIdentitySecurityLogRepository _repository;
    public IdentitySecurityLogAppService(IIdentitySecurityLogRepository repository)
    {
        _repository = repository;
    }
    
    public Task<PagedResultDto<IdentitySecurityLogDto>> MyListAsync(IdentitySecurityLogListDto input)
    {
        // This overwrites any UserId the caller supplied, so this path lists only the signed-in
        // user's own logs.
        input.UserId = CurrentUser.GetId();
        return GetPageListAsync(input);
    }

    public async Task<IdentitySecurityLogDto> GetAsync(Guid id)
    {
        // The id is matched together with the current user's id rather than on its own.
        var entity = await _repository.GetByUserIdAsync(id,userId: CurrentUser.GetId());        
        return ObjectMapper.Map<IdentitySecurityLog,IdentitySecurityLogDto>(entity);
    }

    [Authorize("AbpIdentity.Users")]
    public Task<PagedResultDto<IdentitySecurityLogDto>> GetListAsync(IdentitySecurityLogListDto input)
    {
        return GetPageListAsync(input);
    }

    private async Task<PagedResultDto<IdentitySecurityLogDto>>GetPageListAsync(IdentitySecurityLogListDto input)
    {
        var entityDtos= new List<IdentitySecurityLogDto>();

        
        var totalCount = await _repository.GetCountAsync(action: input.Action,userId: input.UserId,startTime:input.StartOn,endTime:input.EndOn
            );
        
        // When nothing matches, the list query and parser creation are skipped, and a page with
        // total 0 and no items is returned.
        if (totalCount > 0)
        {
            // A single parser instance serves every entry on the page.
            var uaParser = UserAgentParser.GetDefault();
            
            var entities = await _repository.GetListAsync(input.Sorting,
                input.MaxResultCount,
                input.SkipCount,
                startTime:input.StartOn,endTime:input.EndOn,
                action: input.Action,userId: input.UserId);
            
            entityDtos= ObjectMapper.Map<List<IdentitySecurityLog>,List<IdentitySecurityLogDto>>(entities);
            foreach (var entityDto in entityDtos)
            {
                // Entries whose BrowserInfo is null, empty or whitespace keep the three client
                // fields unset.
                if (!entityDto.BrowserInfo.IsNullOrWhiteSpace())
                {
                    var clientInfo= uaParser.Parse(entityDto.BrowserInfo);
                    entityDto.ClientUA = clientInfo.UA.Family;
                    entityDto.ClientDevice=clientInfo.Device.Family;
                    entityDto.ClientOS=clientInfo.OS.Family;
                }
            }
        }

        return new PagedResultDto<IdentitySecurityLogDto>(totalCount,entityDtos);
    }
}
