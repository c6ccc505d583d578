// Stand-ins for DOTween (DG, DG.Tweening) and Unity's UnityEngine.SceneManagement and
// UnityEngine.Serialization: the game only names these namespaces in `using` lines and calls
// nothing in them, so each holds one internal marker type, which is what makes the namespace exist.
namespace DG { internal static class Namespace { } }
namespace DG.Tweening { internal static class Namespace { } }
namespace UnityEngine.SceneManagement { internal static class Namespace { } }
namespace UnityEngine.Serialization { internal static class Namespace { } }

