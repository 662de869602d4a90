/*
 * The directive links the NorriVan project, so this single-file program can create its feature and
 * component objects and write each property to the console.
 */
#:project ../NorriVan/NorriVan.csproj
// Fills the two NorriVan data classes and prints what they hold: run with
// dotnet run examples/FeatureDefExample.cs
using System;
using System.Collections.Generic;
using NorriVan;

var feature = new SelectableFeatureDef {
	Id = "fan",
	Name = "Fan",
	SourcePath = @"DCHU\Fan",
	TargetPath = @"C:\Program Files\Fan",
	IsExtension = false,
	Files = new HashSet<string>()
};
feature.Files.Add("Fan.bat");
// Files is a HashSet, so this second "Fan.bat" is ignored and the set keeps two names.
feature.Files.Add("Fan.bat");
feature.Files.Add("FanSetting.ini");

var component = new ExtraComponent { Name = "Language pack" };

Console.WriteLine($"Feature {feature.Id}: {feature.Name}, {feature.SourcePath} -> {feature.TargetPath}, extension: {feature.IsExtension}");
// This prints a count of 2, and the order of the joined names follows the set's enumeration rather
// than the order of the Add calls.
Console.WriteLine($"Files ({feature.Files.Count}): {string.Join(", ", feature.Files)}");
// The initializer sets only Name, so Localization shows whatever value ExtraComponent gives it by
// default.
Console.WriteLine($"Component {component.Name}, localization: {component.Localization}");
