using UnityEngine;

namespace Game
{
	/// <summary>
	/// The player's saved progress, read from and written to PlayerPrefs at once. Skin 0 is
	/// unlocked and selected on a first start.
	/// </summary>
	public class GameDatas
	{
		public GameDatas()
		{
			if (!IsSkinUnlocked(0))
			{
				UnlockSkin(0);
				selectedSkinId = 0;
			}
		}

		#region Accessors

		public int coins
		{
			get => PlayerPrefs.GetInt("Coins");
			set => PlayerPrefs.SetInt("Coins", value);
		}

		public int bestScore
		{
			get => PlayerPrefs.GetInt("BestScore");
			set => PlayerPrefs.SetInt("BestScore", value);
		}

		public int bestTrack
		{
			get => PlayerPrefs.GetInt("BestTrack");
			set => PlayerPrefs.SetInt("BestTrack", value);
		}

		public int selectedSkinId
		{
			get => PlayerPrefs.GetInt("SelectedSkinId");
			set => PlayerPrefs.SetInt("SelectedSkinId", value);
		}

		public float sensitivity
		{
			get => PlayerPrefs.GetFloat("Sensitivity", 1f);
			set => PlayerPrefs.SetFloat("Sensitivity", value);
		}

		public int unlockedSkinCount
		{
			get => PlayerPrefs.GetInt("UnlockedSkinCount");
		}

		#endregion

		#region Methods

		public bool IsSkinUnlocked(int id)
		{
			return PlayerPrefs.GetInt("Skin" + id) == 1;
		}

		/// <summary>
		/// Unlocking a skin twice counts it once.
		/// </summary>
		public void UnlockSkin(int id)
		{
			if (!IsSkinUnlocked(id))
			{
				PlayerPrefs.SetInt("Skin" + id, 1);
				PlayerPrefs.SetInt("UnlockedSkinCount", unlockedSkinCount + 1);
			}
		}

		#endregion
	}
}
