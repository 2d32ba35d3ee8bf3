/*
 * Declares the security-log operations: two paged lists that take the same filter DTO, and a
 * lookup of one log by id.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace IxvoLio.Abp.Identity;

public interface IIdentitySecurityLogAppService : IApplicationService
{
    Task<PagedResultDto<IdentitySecurityLogDto>> MyListAsync(IdentitySecurityLogListDto input);
    Task<IdentitySecurityLogDto> GetAsync(Guid id);
    Task<PagedResultDto<IdentitySecurityLogDto>> GetListAsync(IdentitySecurityLogListDto input);
}
