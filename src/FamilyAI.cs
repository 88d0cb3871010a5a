/*
 * Runs the family of a computer-controlled faction. Init picks a home town by the council's
 * faction, founds the family with one head of random age and then calls the base Init. Birth,
 * pregnancy and illness notices are silenced, and the head's death starts succession, which takes
 * the default heir or creates a new adult child. The other overrides filter FamilyMembers for
 * spouses, election candidates and job seekers, and the player can never marry into this family.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FamilyAI : Family
{
	public override void Init(FactionCouncil fc)
	{
		// Factions not listed leave homeTownName as it was, and the town is then found by
		// GameObject name.
		switch (fc.GetFaction())
		{
			case factions.danmark:
				homeTownName = "id_name_kopenhagen";
				break;
			case factions.england:
				homeTownName = "id_name_cork";
				break;
			case factions.france:
				homeTownName = "id_name_bordeaux";
				break;
			case factions.netherland:
				homeTownName = "id_name_denhaag";
				break;
			case factions.spain:
				homeTownName = "id_name_porto";
				break;
			case factions.hanse:
				homeTownName = "id_name_hamburg";
				break;
		}

		hometown = GameObject.Find(homeTownName).GetComponent<Town>();
		paterfamilias = new Individual(true, new Location(hometown), null, null, false, fc.GetFaction());
		// Random.Range with ints excludes the upper bound, so the age falls between 240 and 599.
		paterfamilias.age = UnityEngine.Random.Range(240, 600);
		paterfamilias.family = this;

		progenitor = paterfamilias;

		// The head is linked and added before base.Init runs.
		AddFamilyMember(paterfamilias);

		base.Init(fc);
	}

	protected override void Simulate()
	{
		base.Simulate();
	}

	protected override void ChildBornMessage(Individual person_, bool _twins)
	{
	}

	protected override void PregnantMessage(Individual person_)
	{
	}

	public override bool CanBeMarriedByPlayer(Individual _person)
	{
		return false;
	}

	protected override void IllnessMessage(Individual _person)
	{
	}

	public override void DeadMessage(Individual _person, Individual _battleOpponent)
	{
		if (_person == paterfamilias)
		{
			SetNewPaterfamilias();
		}
	}

	protected override List<Individual> FindPossibleSpousesInFamily(Individual seeker_)
	{
		List<Individual> list = new List<Individual>();

		if (seeker_ == null)
		{
			Debug.LogError("Seeker is null");
			return list;
		}

		foreach (Individual person in FamilyMembers)
		{
			if (person == null)
			{
				Debug.LogError("Person is null");
				continue;
			}

			Debug.Log(name + " male: " + person.male + " spouse: " + (person.spouse != null) + " age: " + person.age);

			// A match must be of the other sex, not a woman with a job, neither married nor
			// promised, strictly older than majorityAge, and not the head, the default heir or the
			// oldest living daughter.
			if (person.male != seeker_.male)
			{
				if (!person.male && person.jobMode != Jobmode.none)
				{
					continue;
				}

				if (person.spouse == null && person.promisedSpouse == null)
				{
					if (person.age > person.family.familyConfig.majorityAge)
					{
						if (person != paterfamilias && person != defaultHeir && !person.oldestLivingDaughter)
						{
							list.Add(person);
						}
					}
				}
			}
		}

		return list;
	}

	public override Individual FindCandidateForElection(Town _town)
	{
		// The first pass prefers a jobless adult who is male or married, the second accepts any
		// jobless adult, and null means nobody qualifies; here age is compared with >=.
		foreach (Individual person in FamilyMembers)
		{
			if (person.jobMode == Jobmode.none && person.age >= familyConfig.majorityAge)
			{
				if (person.male || person.spouse != null)
				{
					return person;
				}
			}
		}

		foreach (Individual person in FamilyMembers)
		{
			if (person.jobMode == Jobmode.none && person.age >= familyConfig.majorityAge)
			{
				return person;
			}
		}

		return null;
	}

	public override List<Individual> GatherIndividualsForJobs()
	{
		List<Individual> list = new List<Individual>();

		foreach (Individual person in FamilyMembers)
		{
			if (person.IsAdult() && person.jobMode == Jobmode.none)
			{
				list.Add(person);
			}
		}

		return list;
	}

	public override void CheckHeir(Individual gonePerson)
	{
		if (defaultHeir == gonePerson)
		{
			defaultHeir = FindDefaultHeir();
		}
	}

	public override void SetNewPaterfamilias()
	{
		// With no heir, a new child of the current head is made, with head and spouse in the
		// parent order that matches the head's sex. It is added to both parents and to the family
		// and becomes head at age 240.
		if (defaultHeir == null)
		{
			Individual NPC;

			if (paterfamilias.male)
			{
				NPC = new Individual(true, paterfamilias.currentLocation, paterfamilias, paterfamilias.spouse, false, factions._num);
			}
			else
			{
				NPC = new Individual(true, paterfamilias.currentLocation, paterfamilias.spouse, paterfamilias, false, factions._num);
			}

			if (paterfamilias.spouse != null)
			{
				paterfamilias.spouse.children.Add(NPC);
			}

			paterfamilias.children.Add(NPC);
			NPC.family = paterfamilias.family;
			paterfamilias.family.AddFamilyMember(NPC);
			NPC.age = 240;
			paterfamilias = NPC;
		}
		else
		{
			paterfamilias = defaultHeir;
		}

		// The heir is recomputed after every succession.
		defaultHeir = FindDefaultHeir();
	}
}
