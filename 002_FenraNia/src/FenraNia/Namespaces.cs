// Namespaces that the pages import and use nothing from.
namespace FenraNia.Tables { }
namespace FenraNia.Movement { }
namespace FenraNia.Web { }
namespace FenraNia.Base { }
namespace Microsoft.FluentUI.AspNetCore.Components { }
namespace FenraNia.Email { }
namespace FenraNia.Base.SysAdmin { }
namespace FenraNia.Base.Enterprise { }
