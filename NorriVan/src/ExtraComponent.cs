/*
 * Plain data holder pairing a name with a localization flag; no logic.
 */
namespace NorriVan {
	public class ExtraComponent {
		public string Name;
		public bool Localization;
	}
}
