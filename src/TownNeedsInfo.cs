/*
 * Plain record pairing one town's need for a good category and quality with its amount,
 * fulfillment and consumption figures, all set by its single constructor.
 */
using UnityEngine;

public class TownNeedsInfo {

	public Town town;
	public goodCategory category;
	public goodQuality quality;
	public int amount;
	public float fullfillment;
	public float consumption;

	public TownNeedsInfo(Town town_,goodCategory category_, goodQuality quality_, int amount_, float fullfillment_, float consumption_) {
		town = town_;
		category = category_;
		quality = quality_;
		amount = amount_;
		fullfillment = fullfillment_;
		consumption = consumption_;
	}
}
