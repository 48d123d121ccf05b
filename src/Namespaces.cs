// Namespaces that the game's files import but whose types are not part of this client.
namespace EvbeDor.Map.MapTree { }
namespace EvbeDor.Missions { }
namespace Wade { }
namespace Lang { }
