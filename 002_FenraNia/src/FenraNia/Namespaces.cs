// Namespaces that the code imports and uses nothing from.
namespace Brasator.FenraNia.Resources { }
namespace Brasator.FenraNia.Code { }
namespace FenraNia.Tables { }
namespace FenraNia.Movement { }
namespace Microsoft.FluentUI.AspNetCore.Components { }
namespace FenraNia.Email { }
namespace FenraNia.Base.SysAdmin { }
namespace FenraNia.Base.Enterprise { }
namespace Amazon.S3 { }
namespace Amazon.S3.Model { }
namespace Azure.Storage.Blobs { }
namespace Azure.Storage.Blobs.Specialized { }
namespace AngleSharp { }
namespace AngleSharp.Dom { }
