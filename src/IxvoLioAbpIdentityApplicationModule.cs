/*
 * Registers AutoMapper as this module's object mapper and adds its mapping profiles, which the
 * user service's ObjectMapper.Map calls depend on.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;
using IxvoLio.Abp.IP2Region;

namespace IxvoLio.Abp.Identity
{
    [DependsOn(
       typeof(IP2RegionModule),
      typeof(AbpIdentityApplicationModule),
        typeof(IxvoLioAbpIdentityApplicationContractsModule),
        typeof(IxvoLioAbpIdentityDomainModule)
    )]
    public class IxvoLioAbpIdentityApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddAutoMapperObjectMapper<IxvoLioAbpIdentityApplicationModule>();
            Configure<AbpAutoMapperOptions>(options =>
            {
                // validate: true checks the mapping configurations when the maps are registered.
                options.AddMaps<IxvoLioAbpIdentityApplicationModule>(validate: true);
            });
        }
    }
}
