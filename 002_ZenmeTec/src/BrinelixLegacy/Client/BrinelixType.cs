namespace ZenmeTec.BrinelixLegacy.Client {
	/// <summary>
	/// Marker base type for the card kind used as the first type argument of LoyBrinelixLegacyBase.
	/// </summary>
	public class BrinelixType {

	}

	/// <summary>
	/// Marks the gift card request classes.
	/// </summary>
	public class Gc : BrinelixType {

	}
}
