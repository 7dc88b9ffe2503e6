/// <summary>
/// Holds the asset names for one controller family. init fills the two shared instances, PS and
/// XBOX.
/// </summary>
public class ButtonAssets
{
	public static ButtonAssets PS;
	public static ButtonAssets XBOX;
	public string name;
	public string actionButton;
	public string optionsHudButton;
	public string bookHudButton;
	public string bookButton;
	public string movement;

	public ButtonAssets()
	{
	}

	/// <summary>
	/// Must run before PS or XBOX are read, since both stay null until then.
	/// </summary>
	public static void init()
	{
		PS = new ButtonAssets();
		PS.name = "ps";
		PS.actionButton = "psbutton_x";
		PS.optionsHudButton = "ui_hud_options_ps";
		PS.bookHudButton = "ui_hud_book_ps";
		PS.bookButton = "psbutton_triangle";
		PS.movement = "psbutton_lstick";

		XBOX = new ButtonAssets();
		XBOX.name = "xbox";
		XBOX.actionButton = "xboxbutton_a";
		XBOX.optionsHudButton = "ui_hud_options_xbox";
		XBOX.bookHudButton = "ui_hud_book_xbox";
		XBOX.bookButton = "xboxbutton_y";
		XBOX.movement = "psbutton_dpad";
	}
}
