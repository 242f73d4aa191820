// Namespaces that the pages import and use nothing from.
namespace FenraNia.Tables { }
namespace FenraNia.Movement { }
namespace FenraNia.Web { }
namespace Microsoft.FluentUI.AspNetCore.Components { }
