// Stand-in for the Unity engine's UI namespace, which the scripts import; its graphics draw nothing.
namespace UnityEngine.UI {

    public class Graphic : Behaviour {
    }
}
