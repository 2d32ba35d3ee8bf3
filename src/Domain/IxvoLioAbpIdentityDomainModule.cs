/*
 * Empty ABP domain module; a test checks that the application loads it.
 */
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Identity;

public class IxvoLioAbpIdentityDomainModule : AbpModule { }
