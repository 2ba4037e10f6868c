namespace ZenmeTec.FreebeesLegacy.Client {
	/// <summary>
	/// Marker base type for the card kind used as the first type argument of LoyFreebeesLegacyBase.
	/// </summary>
	public class FreebeesType {

	}

	/// <summary>
	/// Marks the gift card request classes.
	/// </summary>
	public class Gc : FreebeesType {

	}
}
