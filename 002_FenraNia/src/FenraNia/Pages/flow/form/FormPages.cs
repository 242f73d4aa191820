/*
 * Gives four form page models the same helper members as expression-bodied properties. Each read
 * builds a new CommonService and a new PhysicalFileProvider rooted at Global.RootPath, so nothing
 * is shared or cached between uses. The images and download models also resolve
 * IOptions<AppSetting> from the request's services, so those reads work only while HttpContext is
 * set, and GetRequiredService throws if no such service is registered.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

namespace FenraNia.Pages.flow.form
{
    // The members that the form pages share: the form tables' repositories, the web root and the storage settings.
    public partial class indexModel
    {
        CommonService _commonService => new CommonService();
        PhysicalFileProvider _fileProviderFactory => new PhysicalFileProvider(Global.RootPath);
    }

    public partial class editModel
    {
        CommonService _commonService => new CommonService();
        PhysicalFileProvider _fileProviderFactory => new PhysicalFileProvider(Global.RootPath);
    }

    public partial class imagesModel
    {
        CommonService _commonService => new CommonService();
        PhysicalFileProvider _fileProviderFactory => new PhysicalFileProvider(Global.RootPath);
        IOptions<AppSetting> optAppSetting => HttpContext.RequestServices.GetRequiredService<IOptions<AppSetting>>();
    }

    public partial class downloadModel
    {
        CommonService _commonService => new CommonService();
        PhysicalFileProvider _fileProviderFactory => new PhysicalFileProvider(Global.RootPath);
        IOptions<AppSetting> optAppSetting => HttpContext.RequestServices.GetRequiredService<IOptions<AppSetting>>();
    }
}
