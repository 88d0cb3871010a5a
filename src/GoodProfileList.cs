/*
 * Serializable wrapper holding an array of per-level good profiles.
 */
using System;

[Serializable]
public class GoodProfileList
{
	public GoodProfileLevel[] items;
}
