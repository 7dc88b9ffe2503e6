// Replacement for DOTween (DG.Tweening.Plugins.Options): the plug-in option types named in TweenerCore's type arguments.
namespace DG.Tweening.Plugins.Options
{
	public interface IPlugOptions
	{
	}

	/// <summary>
	/// Empty here. DOTween's FloatOptions has a snapping field.
	/// </summary>
	public struct FloatOptions : IPlugOptions
	{
	}
}
