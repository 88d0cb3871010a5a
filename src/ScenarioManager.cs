/*
 * Keeps one static instance that holds the active Scenario, and uses emptyScenario as the idle
 * placeholder. StartScenario creates a scenario from a prefab under this object only while the
 * manager is idle. The scenario reports success or failure back, and either one resets the manager
 * to the placeholder. After loading, the manager finds the container again and restores the
 * scenario's steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScenarioManager : SerializableMonoBehaviour {
    public static   ScenarioManager instance;

    public Scenario currentScenario { get { return _currentScenario; } }

    public ScenarioContainer container;
    public Scenario _currentScenario;
    [SerializeField]
    Scenario emptyScenario;

    public void StartScenario(GameObject scenario_) {
        // A call made while another scenario is active is ignored.
        if (_currentScenario == emptyScenario) {
            GameObject g = Instantiate(scenario_, transform);
            Scenario s = g.GetComponent<Scenario>();
            _currentScenario = s;
            _currentScenario.StartScenario();
        }
    }

    public void OnCurrentScenarioAccomplished() {
        _currentScenario = emptyScenario;
    }

    public void OnCurrentScenarioFailed() {
        _currentScenario = emptyScenario;
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer) {
        base.FinalizeSerializationFromSerializer(serializer);
        // The steps are restored only when reading a save, not when writing one.
        if (!serializer.IsWriting()) {
            container = FindObjectOfType<ScenarioContainer>();
            if (_currentScenario != null) {
                _currentScenario.RestoreAfterLoad();
            }
        }
    }

    /// <summary>
    /// This flag makes sure instance and the placeholder are set only once.
    /// </summary>
    bool alreadyStarted;
    void Start () {
		if (!alreadyStarted) {
            instance = this;
            _currentScenario = emptyScenario;
            alreadyStarted = true;
        }
    }
}
