// Namespaces that the pages import and use nothing from.
namespace Brasator.FenraNia.Resources { }
namespace Brasator.FenraNia.Code { }
namespace FenraNia.Tables { }
namespace FenraNia.Movement { }
namespace FenraNia.Base { }
namespace Microsoft.FluentUI.AspNetCore.Components { }
