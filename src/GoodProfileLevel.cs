/*
 * Pairs a market level with its good-category profiles for serialization.
 */
using System;

[Serializable]
public class GoodProfileLevel
{
	public marketLevel level;

	public GoodCategoryProfile[] goodProfiles;
}
