/*
 * Serializable holder for a single integer field named fill.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GameDate {
    public int fill;
}
