using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the engine's scene files hold for the game's components: each serialized reference is
/// given an object of its type, as the scene's author would have wired it in the editor. A
/// reference to a manager that keeps a static instance points at the one already in the game;
/// a field named *prefab* gets a prefab asset; arrays and lists stay as the loader leaves them.
/// </summary>
public static class SceneWiring
{
	const int MaxDepth = 6;
	const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Dictionary<Type, Component> managers = new Dictionary<Type, Component>();
	/// <summary>
	/// What a scene holds once, made by the builders themselves, and the world's entities, which
	/// the game assigns at run time: a reference to one of these is never given a new object.
	/// </summary>
	static readonly Type[] notWired =
	{
		typeof(Town), typeof(Convoy), typeof(Ship), typeof(Family), typeof(PlayerTrader), typeof(BaseCouncil),
		typeof(StrategyTrading), typeof(SceneController), typeof(Scenario), typeof(GameController), typeof(TownManager),
		typeof(CouncilManager), typeof(ApplicationManager), typeof(IOManager), typeof(SoundManager), typeof(CameraManager),
		typeof(EventController), typeof(BattleManager), typeof(ScenarioManager), typeof(MissionManager), typeof(CameraController),
		typeof(UiMain), typeof(BackgroundMusic), typeof(PirateManager), typeof(HintManager), typeof(Achievements), typeof(MissionButton)
	};
	static int prefabCount;
	/// <summary>What the scene's objects carry beside them, which the code fetches with GetComponent.</summary>
	static readonly Dictionary<Type, Action<Component>> beside = new Dictionary<Type, Action<Component>>
	{
		{ typeof(MissionButton), c => { Add<Outline>(Get<RawImage>(c, "bgButton").gameObject); Add<StyledButton>(c.gameObject); } },
		{ typeof(HintButton), c => Add<StyledButton>(c.gameObject) },
		{ typeof(HintWindow), c => { Wire(c.gameObject.AddComponent<TutorialHelpText>());
			foreach (string side in new[] { "parentRight", "parentLeft", "parentMiddle" }) Get<Transform>(c, side).SetParent(c.transform.parent, false); } },
		{ typeof(LocalizedText), c => Add<Text>(c.gameObject) },
		{ typeof(PortraitParents), c => Add<ClickOnParents>(c.gameObject) },
		{ typeof(Portrait), c => Add<BoxCollider>(c.gameObject) },
		{ typeof(BattleUI), c => Add<ScrollRect>(Get<GameObject>(c, "scrollView")) },
		{ typeof(IndividualDetailView), c => { foreach (string b in new[] { "openFamilyTreeButton", "setAsCaptian", "setAsAgent", "setAsMayorCandidate", "recallFromJob", "searchForSpouse", "setAsHeir" })
			Add<TooltipTrigger>(Get<Component>(c, b).gameObject); } },
		{ typeof(CouncilMenuPage), c => { Set(c, "factions", Enumerable.Range(0, (int)factions._num).Select(i => Create<CouncilFaction>("Faction" + i, c.transform)).ToArray());
			foreach (string b in new[] { "startAutomaticElection", "startManualElection" }) { Add<StyledButton>(Get<GameObject>(c, b)); Add<TooltipTrigger>(Get<GameObject>(c, b)); } } },
		{ typeof(StatusBar), c => { Add<StandingAnimation>(Get<Image>(c, "standingImage").gameObject);
			Set(c, "moneyAnimationPrefab", Prefab("Host/MoneyAnimation", typeof(LerpHelper), typeof(Text))); } },
	};

	static void Add<T>(GameObject go) where T : Component
	{
		if (go.GetComponent<T>() == null)
		{
			Wire(go.AddComponent<T>(), MaxDepth);
		}
	}

	public static void Reset()
	{
		managers.Clear();
	}

	/// <summary>Adds a new object with component T under parent (or at the root) and wires it.</summary>
	public static T Create<T>(string name, Transform parent = null, bool wire = true) where T : Component
	{
		return (T)Create(typeof(T), name, parent, wire ? 0 : MaxDepth + 1);
	}

	/// <summary>Adds a new object with a component of the type; a depth past MaxDepth leaves it unwired.</summary>
	public static Component Create(Type type, string name, Transform parent, int depth)
	{
		GameObject go = NewObject(name, parent);
		if (type == typeof(Cloth))
		{
			// The engine's cloth requires a skinned mesh renderer beside it.
			go.AddComponent<SkinnedMeshRenderer>();
		}
		Component c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
		if (IsManager(type))
		{
			managers[type] = c;
		}
		Wire(c, depth);
		return c;
	}

	/// <summary>An object carrying all these components (added before any is wired), wired.</summary>
	public static GameObject Build(string name, Transform parent, params Type[] components)
	{
		GameObject go = NewObject(name, parent);
		foreach (Type type in components)
		{
			Component c = go.AddComponent(type);
			if (IsManager(type))
			{
				managers[type] = c;
			}
		}
		foreach (Type type in components)
		{
			Wire(go.GetComponent(type));
		}
		return go;
	}

	/// <summary>A prefab asset under this Resources path, built as Build does.</summary>
	public static GameObject Prefab(string path, params Type[] components)
	{
		return EngineHost.RegisterPrefab(path, () => Build(path, null, components));
	}

	public static GameObject NewObject(string name, Transform parent)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	/// <summary>Fills every empty serialized reference of c, and of what it creates, down to a depth.</summary>
	public static void Wire(Component c, int depth = 0)
	{
		if (depth > MaxDepth)
		{
			return;
		}
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
		{
			if (t.Assembly == typeof(GameObject).Assembly)
			{
				break;
			}
			foreach (FieldInfo f in t.GetFields(Declared))
			{
				if (!IsSerialized(f))
				{
					continue;
				}
				if (IsArtArray(f.FieldType) && ((Array)f.GetValue(c)).Length == 0)
				{
					f.SetValue(c, ArtArray(f.FieldType.GetElementType(), f.Name));
					continue;
				}
				if (IsSlotArray(f.FieldType) && ((Array)f.GetValue(c)).Length == 0)
				{
					// Objects and toggles the code switches by faction, tab or level: one for each slot.
					Type element = f.FieldType.GetElementType();
					Array slots = Array.CreateInstance(element, ArtSlots);
					for (int i = 0; i < ArtSlots; i++)
					{
						slots.SetValue(element == typeof(GameObject) ? NewObject(f.Name + i, c.transform) : (object)Create(element, f.Name + i, c.transform, MaxDepth), i);
					}
					f.SetValue(c, slots);
					continue;
				}
				if (!IsEmpty(f.GetValue(c)))
				{
					continue;
				}
				object value = MakeFor(f, c, depth);
				if (value != null)
				{
					f.SetValue(c, value);
				}
			}
		}
		if (beside.TryGetValue(c.GetType(), out Action<Component> add))
		{
			add(c);
		}
	}

	static object MakeFor(FieldInfo f, Component owner, int depth)
	{
		Type ft = f.FieldType;
		if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
		{
			return MakePrefab(ft, owner.GetType().Name + "/" + f.Name + "_" + prefabCount++, depth);
		}
		if (ft == typeof(GameObject))
		{
			return NewObject(f.Name, owner.transform);
		}
		if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
		{
			if (Array.Exists(notWired, t => t.IsAssignableFrom(ft)))
			{
				return null;
			}
			Component found = typeof(Transform).IsAssignableFrom(ft) ? null : owner.gameObject.GetComponent(ft);
			if (found != null || (managers.TryGetValue(ft, out found) && found != null))
			{
				return found;
			}
			return Create(ft, f.Name, owner.transform, depth + 1);
		}
		if (typeof(UnityEngine.Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
		{
			UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(ft);
			asset.name = f.Name;
			return asset;
		}
		return null;
	}

	/// <summary>A prefab asset with a wired component of the field's type on its root.</summary>
	public static object MakePrefab(Type type, string path, int depth)
	{
		GameObject root = EngineHost.RegisterPrefab("Host/" + path, () =>
		{
			GameObject go = NewObject(path, null);
			if (type != typeof(GameObject) && type != typeof(Transform) && type != typeof(RectTransform))
			{
				Wire(go.AddComponent(type), depth + 1);
			}
			return go;
		});
		if (type == typeof(GameObject))
		{
			return root;
		}
		return typeof(Transform).IsAssignableFrom(type) ? (object)root.transform : root.GetComponent(type);
	}

	/// <summary>Art the code indexes by faction, ship type, level and so on: a blank for each slot.</summary>
	const int ArtSlots = 24;

	static bool IsArtArray(Type t)
	{
		return t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()) && !typeof(Component).IsAssignableFrom(t.GetElementType())
			&& t.GetElementType() != typeof(GameObject) && t.GetElementType().GetConstructor(Type.EmptyTypes) != null;
	}

	static bool IsSlotArray(Type t)
	{
		Type element = t.IsArray ? t.GetElementType() : null;
		return element == typeof(GameObject) || (element != null && typeof(Component).IsAssignableFrom(element) && !element.IsAbstract
			&& element.Assembly == typeof(GameObject).Assembly);
	}

	static Array ArtArray(Type element, string name)
	{
		Array art = Array.CreateInstance(element, ArtSlots);
		for (int i = 0; i < ArtSlots; i++)
		{
			UnityEngine.Object blank = (UnityEngine.Object)Activator.CreateInstance(element);
			blank.name = name + i;
			art.SetValue(blank, i);
		}
		return art;
	}

	static bool IsSerialized(FieldInfo f)
	{
		if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(HideInInspector), false))
		{
			return false;
		}
		return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
	}

	static bool IsEmpty(object value)
	{
		if (value is UnityEngine.Object o)
		{
			return o == null;
		}
		return value == null;
	}

	static bool IsManager(Type t)
	{
		FieldInfo f = t.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null && f.FieldType.IsAssignableFrom(t))
		{
			return true;
		}
		PropertyInfo p = t.GetProperty("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		return p != null && p.PropertyType.IsAssignableFrom(t);
	}

	/// <summary>Sets a field by name, private ones and those of base classes included.</summary>
	public static void Set(object target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Declared);
			if (f != null)
			{
				f.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	public static T Get<T>(object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Declared);
			if (f != null)
			{
				return (T)f.GetValue(target);
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
