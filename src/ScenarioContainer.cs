/*
 * Holds references to the tutorial and carrot scenario objects; the class has no behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScenarioContainer : MonoBehaviour
{
    public GameObject tutorialScenario;
    public GameObject carrotScenario;
}
