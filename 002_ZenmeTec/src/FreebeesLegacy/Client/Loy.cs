/*
 * Empty FreebeesType subclass that serves as a generic type tag.
 */
namespace ZenmeTec.FreebeesLegacy.Client {
	public class Loy : FreebeesType { }
}
