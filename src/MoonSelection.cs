using System;
using System.Linq;
using LevelTypes = LethalLib.Modules.Levels.LevelTypes;

namespace TungTungTungSahur;

/// <summary>
/// Translates a human Moons config string ("All", "Vanilla", "Modded",
/// "Experimentation, Titan, Rend") into something LethalLib accepts.
/// </summary>
/// <remarks>
/// LethalLib identifies vanilla moons with the <see cref="LevelTypes"/> flags and
/// modded moons with their spawn scene's name string, so the two get split here.
/// </remarks>
internal sealed class MoonSelection
{
    /// <summary>Vanilla moon flags to pass to LethalLib.</summary>
    public LevelTypes VanillaLevelFlags { get; }

    /// <summary>Anything that was not recognised as a vanilla moon; LethalLib treats these as modded spawn scene names.</summary>
    public string[] CustomMoonNames { get; }

    private MoonSelection(LevelTypes vanillaLevelFlags, string[] customMoonNames)
    {
        VanillaLevelFlags = vanillaLevelFlags;
        CustomMoonNames = customMoonNames;
    }

    /// <summary>
    /// Splits on commas and trims each token. A token naming a vanilla moon is ORed into the flags,
    /// and any other token is kept as written, so a repeated unknown name appears twice. Throws
    /// when no non-blank token is left, as for " , ,".
    /// </summary>
    public static MoonSelection Parse(string configuredMoons)
    {
        string[] tokens = configuredMoons
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(moonName => moonName.Trim())
            .Where(moonName => moonName.Length > 0)
            .ToArray();

        if (tokens.Length == 0)
        {
            throw new ArgumentException(
                "The 'Moons' config is empty. Use 'All' or list at least one moon.",
                nameof(configuredMoons));
        }

        // None is a flag of its own, so it is replaced by the first real flag rather than combined with it.
        LevelTypes vanillaLevelFlags = LevelTypes.None;
        var customMoonNames = new System.Collections.Generic.List<string>();

        foreach (string moonName in tokens)
        {
            if (TryParseLevelType(moonName, out LevelTypes levelType))
            {
                vanillaLevelFlags = vanillaLevelFlags == LevelTypes.None
                    ? levelType
                    : vanillaLevelFlags | levelType;
            }
            else
            {
                customMoonNames.Add(moonName);
            }
        }

        // Either part may come back empty: an all-vanilla list gives no custom names, and an
        // all-custom list leaves the flags at None.
        return new MoonSelection(vanillaLevelFlags, customMoonNames.ToArray());
    }

    /// <summary>
    /// Recognises a vanilla moon from whatever its name looks like: the LevelTypes
    /// flag itself ("Experimentation"), the spawn scene ("ExperimentationLevel"),
    /// or the in-game routing code ("22-Experimentation"). Only the letters of the
    /// name are compared.
    /// </summary>
    private static bool TryParseLevelType(string moonName, out LevelTypes levelType)
    {
        string lettersOnly = new string(moonName.Where(char.IsLetter).ToArray());

        // Case is ignored, and the second attempt appends "Level", so "titan" also matches a
        // member named TitanLevel.
        return Enum.TryParse(lettersOnly, ignoreCase: true, out levelType)
               || Enum.TryParse(lettersOnly + "Level", ignoreCase: true, out levelType);
    }
}
