// Namespaces that the pages import and use nothing from.
namespace AngleSharp { }
namespace AngleSharp.Dom { }
