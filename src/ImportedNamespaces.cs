// Namespaces that scripts import but never use.
namespace Unity.Burst { }
namespace Unity.Mathematics { }
namespace UnityEngine.Profiling { }
namespace TMPro { }
namespace SimulationData { }
namespace Pathfinding.Util { }
