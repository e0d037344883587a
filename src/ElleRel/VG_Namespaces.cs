// Namespaces the SDK's files import; their types live in ElleRel and ElleRel.Helpers.
namespace ElleRel.Core { }
namespace ElleRel.ClientInterface { }
namespace ElleRel.Pinvoke { }
namespace ElleRel.Defines { }
namespace ElleRel.Config { }
