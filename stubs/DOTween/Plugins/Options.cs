// Stand-in for DOTween's DG.Tweening.Plugins.Options namespace, which MainScreen imports but does not use.
namespace DG.Tweening.Plugins.Options
{
    /// <summary>Placeholder: the namespace needs a type so the game's using directive resolves.</summary>
    internal struct FloatOptions
    {
    }
}
