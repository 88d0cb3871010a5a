/*
 * Holds sprite references assigned in the inspector and hands them out through a static instance
 * that Init sets. Lookups map faction values to crest slots, and a family's crest index to an
 * icon, a flag icon or a UV offset.
 */
using UnityEngine;

/// <summary>
/// Sprite Manager
/// </summary>
public class SpriteManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Init, so it stays null until something calls Init.
    /// </summary>
    public static SpriteManager instance;

    [Header("Flags")]

    public Sprite playerFlag;
    public Sprite[] factionFlags;

    [Header("Crests")]

    public Sprite[] guildCrests;

    public Sprite[] guildCrestsForWorldmapCrests;

    [Header("EventIcons")]

    public Sprite[] customsIcons;
    public Sprite[] goodBanIcons;

    public Sprite fireIcon;

    public Sprite plagueIcon;

    [Header("Individual")]

    public Sprite[] jobSprites;

    public Sprite deadIcon;

    public Sprite illIcon;

    public Sprite pregnantIcon;

    public Sprite marriedIcon;

    public Sprite heirIcon;
    public Sprite noHeirIcon;

    [Header("Family")]

    public Sprite[] familyIcons;
    public Sprite[] familyFlagIcons;

    [Header("Ship")]

    public Sprite[] shipTypeSprites;
    public Sprite[] flagShipTypeSprites;
    public Sprite[] hoverShipTypeSprites;
    public Sprite[] buyShipTypeSprites;
    public Sprite emptyShip;
    public Sprite provisions;
    public Sprite onRoute;

    [Header("Diplomacy")]

    public Sprite familyStanding;

    public void Init()
    {
        instance = this;
    }

    /// <summary>
    /// Hanse through Spain map to guildCrests slots 0 to 5, so France returns guildCrests[2]; any
    /// other faction value returns null.
    /// </summary>
    public Sprite GetFactionCrest(factions faction)
    {
        Sprite s = null;

        switch (faction)
        {
            case factions.hanse:
                s = guildCrests[0];
                break;
            case factions.england:
                s = guildCrests[1];
                break;
            case factions.france:
                s = guildCrests[2];
                break;
            case factions.netherland:
                s = guildCrests[3];
                break;
            case factions.danmark:
                s = guildCrests[4];
                break;
            case factions.spain:
                s = guildCrests[5];
                break;
        }

        return s;
    }

    /// <summary>
    /// Crest indexes 0 to 19 each get a distinct pair built from four x values (0, 0.230, 0.46,
    /// 0.695) and five y values (0 down to -0.8 in steps of 0.2). A null family or any other index,
    /// including -1, returns (0, 0), the same pair as crest 17.
    /// </summary>
    public Vector2 GetUVOffsetForFamilyIcon(Family family)
    {
        if(family == null)
        return new Vector2(0, 0);

        switch (family.familyCrest)
        {
            case 0:
                return new Vector2(0, -0.8f);
            case 1:
                return new Vector2(0.46f, -0.6f);

            case 2:
                return new Vector2(0f, -0.6f);

            case 3:
                return new Vector2(0f, -0.2f);

            case 4:
                return new Vector2(0f, -0.4f);

            case 5:
                return new Vector2(0.46f, -0.2f);

            case 6:
                return new Vector2(0.695f, -0.6f);

            case 7:
                return new Vector2(0.230f, -0.2f);

            case 8:
                return new Vector2(0.230f, -0.4f);

            case 9:
                return new Vector2(0.695f, -0.2f);

            case 10:
                return new Vector2(0.230f, -0.8f);

            case 11:
                return new Vector2(0.695f, -0.8f);

            case 12:
                return new Vector2(0.46f, -0.4f);

            case 13:
                return new Vector2(0.695f, -0.4f);

            case 14:
                return new Vector2(0.230f, -0.6f);
            case 15:
                return new Vector2(0.46f, -0.8f);

            case 16:
                return new Vector2(0.46f, 0f);

            case 17:
                return new Vector2(0f, 0f);

            case 18:
                return new Vector2(0.230f, 0f);

            case 19:
                return new Vector2(0.695f, -0f);

            default:
                return new Vector2(0, 0);
        }
    }

    /// <summary>
    /// A crest of -1 means no crest and yields null. Any other value indexes familyIcons directly,
    /// so it must lie within that array.
    /// </summary>
    public Sprite GetFamilyIcon(Family family)
    {
        if (family == null)
            return null;

        if (family.familyCrest == -1)
            return null;

        return familyIcons[family.familyCrest];
    }

    /// <summary>
    /// Follows the same rules as GetFamilyIcon but reads familyFlagIcons, so crest values must also
    /// fit that array.
    /// </summary>
    public Sprite GetFamilyFlagIcon(Family family)
    {
        if (family == null)
            return null;

        if (family.familyCrest == -1)
            return null;

        return familyFlagIcons[family.familyCrest];
    }
}
