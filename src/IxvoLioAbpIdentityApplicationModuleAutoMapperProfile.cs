/*
 * Defines the AutoMapper maps that the identity application services use. Ignored fields are not
 * copied from the entity; the services fill some of them afterwards, the client fields from the
 * parsed user agent and the leader and main unit fields from repository lookups.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity;
using IdentityUser = Volo.Abp.Identity.IdentityUser;

namespace IxvoLio.Abp.Identity;

public class IxvoLioAbpIdentityApplicationModuleAutoMapperProfile : Profile
{
    public IxvoLioAbpIdentityApplicationModuleAutoMapperProfile()
    {
        CreateMap<IdentitySecurityLog, IdentitySecurityLogDto>()
            .Ignore(x => x.ClientIpRegion)
            .Ignore(x => x.ClientDevice)
            .Ignore(x => x.ClientOS)
            .Ignore(x => x.ClientUA);
        
        CreateMap<IdentityUser, IdentitySampleUserDto>()
            .Ignore(x => x.Leader)
            .Ignore(x => x.LeaderName)
            .Ignore(x => x.MainOrganizationUnitName)
            .Ignore(x => x.MainOrganizationUnitId);
        // Leader and Secretary are read through the unit's extension getters instead of by
        // matching property names.
        CreateMap<OrganizationUnit, OrganizationUnitDto>()
            .ForMember(x => x.Leader, opt => opt.MapFrom((entity, _) => entity.GetLeader()))
            .ForMember(x => x.Secretary, opt => opt.MapFrom((entity, _) => entity.GetSecretary()));
        
            CreateMap<IdentityRole, IdentityRoleDto>();
            CreateMap<OrganizationUnit, OrganizationUnitSimpleDto>();
    }
}
