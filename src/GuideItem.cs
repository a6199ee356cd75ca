/// <summary>
/// The forced tutorial's state: whether a guide is forcing the player's next action, and which one.
/// </summary>
public class GuideItem {
	public enum GuideType {
		Drift,
		Nitro
	}

	public static bool forceGuiding;
	public static GuideType curGuideType;
}
