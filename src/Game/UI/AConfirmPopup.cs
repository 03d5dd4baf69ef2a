namespace Game.UI
{
	/// <summary>
	/// A closable popup that asks the player to go on.
	/// </summary>
	public abstract class AConfirmPopup : AClosablePopup
	{
	}
}
