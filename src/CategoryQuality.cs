/*
 * Pairs a goods category with a quality, given either directly or as an integer that the first
 * constructor maps 0 to 3 onto basic, plain, noble and luxury.
 */
using UnityEngine;

public struct CategoryQuality {
    public goodCategory category;
    public goodQuality quality;

    public CategoryQuality(goodCategory cat, int qual) {
        this.category = cat;
        switch (qual) {
            case 0:
                quality = goodQuality.basic;
                break;
            case 1:
                quality = goodQuality.plain;
                break;
            case 2:
                quality = goodQuality.noble;
                break;
            case 3:
                quality = goodQuality.luxury;
                break;
            // Negative or larger integers fall back to basic rather than throwing.
            default:
                quality = goodQuality.basic;
                break;
        }
    }

    public CategoryQuality(goodCategory cat, goodQuality qual) {
        this.category = cat;
        this.quality = qual;
    }
}
