// Namespaces that the pages import and use nothing from.
namespace Brasator.FenraNia.Resources { }
namespace FenraNia.Tables { }
namespace FenraNia.Movement { }
namespace FenraNia.Web { }
namespace FenraNia.Base { }
namespace Microsoft.FluentUI.AspNetCore.Components { }
