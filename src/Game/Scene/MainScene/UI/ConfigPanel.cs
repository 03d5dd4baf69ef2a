namespace Game.Scene.MainScene.UI
{
	using Game.UI;

	/// <summary>
	/// Panel with the settings, opened from the main menu and closed by its back button
	/// </summary>
	public sealed class ConfigPanel : AUIPanel
	{
	}
}
