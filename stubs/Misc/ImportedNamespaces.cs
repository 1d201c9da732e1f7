// Stand-ins for namespaces the game imports without using anything from them (Google Play Games, SimpleJSON,
// CielaSpike Thread Ninja, the Req/result helpers, Facebook's MiniJSON). A namespace only exists for the game when it
// holds a type, so each holds one empty internal marker.
namespace GooglePlayGames { internal static class ImportedOnly { } namespace BasicApi { internal static class ImportedOnly { } } }
namespace SimpleJSON { internal static class ImportedOnly { } }
namespace CielaSpike { internal static class ImportedOnly { } }
namespace Req { internal static class ImportedOnly { } }
namespace result { internal static class ImportedOnly { } }
namespace Facebook.MiniJSON { internal static class ImportedOnly { } }
