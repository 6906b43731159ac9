// Namespaces that callers of the request layer import; the types they name (ValderixRequest, ServerResponse, the API
// classes and their parameter/response classes) live in the global namespace in this tree.
namespace Server.Status { }
namespace Server.Requests { }
namespace Valderix.Models { }
namespace Valderix.Service.Requests { }
namespace Valderix.Service.Response { }
namespace Valderix.RequestModel { }
namespace Valderix.ResponseModel { }
