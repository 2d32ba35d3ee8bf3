/*
 * Declares an empty ABP module for the contracts layer that configures nothing.
 */
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Identity;

public class IxvoLioAbpIdentityApplicationContractsModule : AbpModule { }
