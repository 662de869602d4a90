/*
 * Mutable feature record with paths, an extension flag and a file set.
 */
using System.Collections.Generic;

namespace NorriVan {
	public class SelectableFeatureDef {
		public string Id;
		public string Name;
		public string SourcePath;
		public string TargetPath;
		public bool IsExtension;
		/// <summary>
		/// Holds each file string at most once; stays null until assigned.
		/// </summary>
		public HashSet<string> Files;
	}
}
