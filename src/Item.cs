/// <summary>
/// A pickup on the track; the race code uses its kinds.
/// </summary>
public class Item {
	public enum ItemType {
		None,
		NitroBlue,
		NitroYellow
	}
}
