// Namespaces that the pages import and use nothing from.
namespace Brasator.FenraNia.Resources { }
namespace Brasator.FenraNia.Code { }
namespace Microsoft.EntityFrameworkCore { }
