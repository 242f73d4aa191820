// Namespaces that pages import and use nothing from.
namespace FenraNia.Email { }
