/*
 * An Image subclass that replaces its sprite with one from the global theme, picked by ImageType.
 * Awake applies the theme only when the global data instance exists and reports it has loaded.
 * Otherwise the sprite set in the editor stays until SetTheme is called directly. Each door type
 * reads a fixed index of DoorSprites, and a theme slot with no sprite leaves the current sprite in
 * place.
 */
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_ImageThemeable : Image
	{
		public CS_GlobalTheme.ENUM_ImageType ImageType = CS_GlobalTheme.ENUM_ImageType.Ignore;

		protected override void Awake()
		{
			base.Awake();

			// Note: This will save off runtime instantiate time by dynamically changing the image theme
			if (!CS_GlobalData.GlobalDataInstance || !CS_GlobalData.GlobalDataInstance.GlobalDataLoaded)
				return;

			SetTheme();
		}

		public void SetTheme()
		{
			// SetTheme reads GlobalThemeInstance directly, while Awake checks only the global data
			// instance, so callers need the theme instance to be set.
			switch (ImageType)
			{
				case CS_GlobalTheme.ENUM_ImageType.SplashScreen:
					if (CS_GlobalTheme.GlobalThemeInstance.ThemeImages.SplashScreen)
						sprite = CS_GlobalTheme.GlobalThemeInstance.ThemeImages.SplashScreen;
					break;

				case CS_GlobalTheme.ENUM_ImageType.PlayerDoor:
					if (CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[2])
						sprite = CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[2];
					break;

				case CS_GlobalTheme.ENUM_ImageType.GeneralDoor:
					if (CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[3])
						sprite = CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[3];
					break;

				case CS_GlobalTheme.ENUM_ImageType.GMDoor:
					if (CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[0])
						sprite = CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[0];
					break;

				case CS_GlobalTheme.ENUM_ImageType.SpectatorDoor:
					if (CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[1])
						sprite = CS_GlobalTheme.GlobalThemeInstance.ThemeImages.DoorSprites[1];
					break;

				case CS_GlobalTheme.ENUM_ImageType.Ignore:
					// Nothing
					break;
			}
		}
	}
}
